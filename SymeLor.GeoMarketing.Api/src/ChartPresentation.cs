using System;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation that draws a chart for each object.
    /// </summary>
    public class ChartPresentation : Presentation
    {
        /// <summary>
        /// Built only inside the library and registered with the base as type Charts.
        /// </summary>
        internal ChartPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations)
            : base(ml, ilr, LayerPresentationType.Charts, presentations)
        {
        }

        /// <summary>
        /// Sets up the presentation from a description.
        /// </summary>
        public void Initialize(ChartPresentationDescription description)
        {
            MapLayer.Map.Layout.BackendMember.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                ChartRendererData data = new ChartRendererData();
                SizeFixationType fixation = MapLayer.HasConstantSymbols ? SizeFixationType.Layout : SizeFixationType.Geo;
                data.PartialCharts = new SymeLor.GeoMarketing.Interfaces.ChartDescription[description.ChartDescriptions.Length];
                for (int i = 0; i < description.ChartDescriptions.Length; i++)
                {
                    data.PartialCharts[i] = ApiTools.ToInterfaces(description.ChartDescriptions[i], fixation);
                    data.PartialCharts[i].MaximumChartSize = MapLayer.ToInternalSize(description.ChartDescriptions[i].MaximumChartSize, MapLayer.HasConstantSymbols);
                }
                data.DrawObjects = description.DrawObjectOutlines;
                data.DrawTransparent = description.DrawTransparent;
                data.LegendTitle = description.LegendTitle;
                data.LegendSubtitle = description.LegendSubtitle;
                data.AdjustLegendAutomatically = description.UseDefaultLegendItemStrings;
                Renderer.SetParameter("DATA", new object[] { data });
            }
            catch (RegioApplicationException ex)
            {
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                throw ex;
            }
            catch (Exception ex)
            {
                MapLayer.Map.Layout.BackendMember.RollbackTransaction();
                RegioApplication.HandleBackendException(ex);
            }
            finally
            {
                MapLayer.Map.Layout.BackendMember.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets up the presentation from a version 15 description: each data series becomes
        /// one chart.
        /// </summary>
        public void Initialize(ChartPresentationDescription15 description)
        {
            ChartPresentationDescription old = ChartPresentationDescription.CreateDefault();
            old.ChartDescriptions = description.ToChartDescriptions();
            old.DrawObjectOutlines = description.DrawObjects;
            old.LegendTitle = description.LegendTitle;
            old.LegendSubtitle = description.LegendSubtitle;
            old.UseDefaultLegendItemStrings = description.UseDefaultLegendItemStrings;
            Initialize(old);
        }

        /// <summary>
        /// Draws the charts of a version 15 description with values of this layer into a bitmap
        /// of the given size; dataSeriesIndex is the series in front.
        /// </summary>
        public System.Drawing.Bitmap Preview15(ChartPresentationDescription15 description, System.Drawing.Size size, bool editable, int dataSeriesIndex)
        {
            ChartRendererData data = new ChartRendererData();
            SizeFixationType fixation = MapLayer.HasConstantSymbols ? SizeFixationType.Layout : SizeFixationType.Geo;
            ChartDescription[] charts = description.ToChartDescriptions();
            data.PartialCharts = new SymeLor.GeoMarketing.Interfaces.ChartDescription[charts.Length];
            for (int i = 0; i < charts.Length; i++)
                data.PartialCharts[i] = ApiTools.ToInterfaces(charts[i], fixation);
            data.DrawObjects = description.DrawObjects;
            data.LegendTitle = description.LegendTitle;
            data.LegendSubtitle = description.LegendSubtitle;
            data.AdjustLegendAutomatically = description.UseDefaultLegendItemStrings;
            return (System.Drawing.Bitmap)Renderer.GetParameter("PREVIEW", new object[] { data, size, editable, dataSeriesIndex });
        }

        /// <summary>
        /// Returns what was set with Initialize as a version 15 description.
        /// </summary>
        public ChartPresentationDescription15 GetData()
        {
            ChartPresentationDescription old = GetDescription();
            ChartPresentationDescription15 description = ChartPresentationDescription15.FromChartDescriptions(old.ChartDescriptions, null, false);
            description.DrawObjects = old.DrawObjectOutlines;
            description.LegendTitle = old.LegendTitle;
            description.LegendSubtitle = old.LegendSubtitle;
            description.UseDefaultLegendItemStrings = old.UseDefaultLegendItemStrings;
            return description;
        }

        /// <summary>
        /// Returns what was set with Initialize as a description.
        /// </summary>
        public ChartPresentationDescription GetDescription()
        {
            try
            {
                ChartPresentationDescription description = ChartPresentationDescription.CreateDefault();
                ChartRendererData data = (ChartRendererData)Renderer.GetParameter("DATA", new object[0]);
                description.ChartDescriptions = new ChartDescription[data.PartialCharts.Length];
                for (int i = 0; i < data.PartialCharts.Length; i++)
                {
                    description.ChartDescriptions[i] = ApiTools.ToApi(data.PartialCharts[i], MapLayer.Map.Project);
                    description.ChartDescriptions[i].MaximumChartSize = MapLayer.ToExternalSize(data.PartialCharts[i].MaximumChartSize, MapLayer.HasConstantSymbols);
                }
                description.DrawObjectOutlines = data.DrawObjects;
                description.DrawTransparent = data.DrawTransparent;
                description.LegendTitle = data.LegendTitle;
                description.LegendSubtitle = data.LegendSubtitle;
                description.UseDefaultLegendItemStrings = data.AdjustLegendAutomatically;
                return description;
            }
            catch (Exception ex)
            {
                RegioApplication.HandleBackendException(ex);
                return ChartPresentationDescription.CreateDefault();
            }
        }

        /// <summary>
        /// Number of columns a chart type needs, 0 when it takes any number. Scaled symbols show
        /// one value each; Klaiber charts compare two values.
        /// </summary>
        public static int GetRequiredColumnCountStatic(ChartType type, bool singleObjects)
        {
            switch (type)
            {
                case ChartType.ScaledSymbol:
                case ChartType.ScaledCube:
                case ChartType.ScaledSphere:
                    return 1;
                case ChartType.Klaiber2D:
                case ChartType.Klaiber3D:
                    return 2;
                default:
                    return 0;
            }
        }
    
        /// <summary>
        /// Number of columns the chart type needs, 0 when it takes any number.
        /// </summary>
        public int GetRequiredColumnCount(ChartType type)
        {
            return GetRequiredColumnCountStatic(type, false);
        }

        /// <summary>
        /// True if every column the charts show exists in the layer.
        /// </summary>
        public bool ColumnsValid()
        {
            foreach (ChartDescription chart in GetDescription().ChartDescriptions)
            {
                foreach (string key in chart.ColumnKeys)
                {
                    if (key != int.MinValue.ToString() && MapLayer.Layer.Columns[key] == null)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the key of the object whose chart is at a layout point, -1 if none.
        /// </summary>
        public int GetObjectKeyAt(System.Drawing.Point layoutPoint)
        {
            return (int)Renderer.GetParameter("KEYAT", layoutPoint, MapLayer.InternalMixin);
        }

        /// <summary>
        /// Returns the rectangle of the chart of an object.
        /// </summary>
        public RECTANGLE GetChartRectangle(int objectKey)
        {
            RectF rect = (RectF)Renderer.GetParameter("RECTANGLE", new object[] { objectKey, MapLayer.InternalMixin });
            return new RECTANGLE(rect);
        }

        /// <summary>
        /// Fills the default legend title and subtitle into the description.
        /// </summary>
        public ChartPresentationDescription GetDefaultLegendTexts(ChartPresentationDescription description)
        {
            ChartRendererData data = new ChartRendererData();
            SizeFixationType fixation = MapLayer.HasConstantSymbols ? SizeFixationType.Layout : SizeFixationType.Geo;
            data.PartialCharts = new SymeLor.GeoMarketing.Interfaces.ChartDescription[description.ChartDescriptions.Length];
            for (int i = 0; i < description.ChartDescriptions.Length; i++)
                data.PartialCharts[i] = ApiTools.ToInterfaces(description.ChartDescriptions[i], fixation);
            data.AdjustLegendAutomatically = description.UseDefaultLegendItemStrings;
            ChartRendererData reply = (ChartRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", new object[] { data });
            description.LegendTitle = reply.LegendTitle;
            description.LegendSubtitle = reply.LegendSubtitle;
            return description;
        }

        /// <summary>
        /// Fills the default legend title, subtitle and column captions of every data series into
        /// the version 15 description and returns it.
        /// </summary>
        public ChartPresentationDescription15 GetDefaultLegendStrings(ChartPresentationDescription15 description)
        {
            ChartRendererData data = new ChartRendererData();
            SizeFixationType fixation = MapLayer.HasConstantSymbols ? SizeFixationType.Layout : SizeFixationType.Geo;
            ChartDescription[] charts = description.ToChartDescriptions();
            data.PartialCharts = new SymeLor.GeoMarketing.Interfaces.ChartDescription[charts.Length];
            for (int i = 0; i < charts.Length; i++)
                data.PartialCharts[i] = ApiTools.ToInterfaces(charts[i], fixation);
            data.AdjustLegendAutomatically = description.UseDefaultLegendItemStrings;
            ChartRendererData reply = (ChartRendererData)Renderer.GetParameter("LEGEND_DEFAULT_TEXTS", new object[] { data });
            description.LegendTitle = reply.LegendTitle;
            description.LegendSubtitle = reply.LegendSubtitle;
            for (int i = 0; i < description.DataSeries.Length; i++)
                description.DataSeries[i].LegendColumnCaptions = reply.PartialCharts[i].ColumnCaptions;
            return description;
        }
}
}
