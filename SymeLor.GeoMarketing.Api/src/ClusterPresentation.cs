using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation Cluster (point layers), drawn by the Backend's cluster renderer.
    /// </summary>
    public class ClusterPresentation : Presentation
    {
        internal ClusterPresentation(MapLayer ml, ILayerRenderer ilr, Presentations presentations) : base(ml, ilr, LayerPresentationType.Cluster, presentations) { }

        /// <summary>
        /// Initialize Presentation Cluster: hands the description to the renderer, the cluster symbol
        /// sizes and the label font size (millimetres, points) as stored; the symbols keep their own sizes,
        /// as the description's defaults are made.
        /// </summary>
        public void Initialize(ClusterPresentationDescription description)
        {
            bool constant = MapLayer.HasConstantSymbols;
            ClusterRendererData data = new ClusterRendererData();
            data.ColumnID = int.Parse(description.ClusterColumnKey);
            data.ScaleLimits = (float[])description.ScaleLimits.Clone();
            data.SymbolColors = (Color[])description.SymbolColors.Clone();
            data.ClusterSymbol = description.ClusterSymbol.InternalSymbol;
            data.SinglePointSymbol = description.SinglePointSymbol.InternalSymbol;
            data.MinClusterSymbolSize = MapLayer.ToInternalSize(description.MinClusterSymbolSize, constant);
            data.MaxClusterSymbolSize = MapLayer.ToInternalSize(description.MaxClusterSymbolSize, constant);
            data.LabelFont = MapLayer.ToInternalSize(description.LabelFont).InternalFont;
            data.LabelFont.Fixation = MapLayer.HasConstantFonts ? SizeFixationType.Layout : SizeFixationType.Geo;
            data.LabelFontScaleFactor = description.LabelFontScaleFactor;
            data.LabelsVisible = description.LabelsVisible;
            data.ScaleLimitForVisibleClusterSymbols = description.ScaleLimitForVisibleClusterSymbols;
            data.MinElementCount = description.MinElementCount;
            data.AdjustLegendAutomatically = description.UseDefaultLegendText;
            data.LegendTitle = description.LegendTitle;
            data.LegendSubtitle = description.LegendSubTitle;
            data.LegendSinglePointSymbolLabel = description.LegendSinglePointSymbolLabel;
            data.LegendClusterSymbolLabel = description.LegendClusterSymbolLabel;
            Renderer.SetParameter("DATA", data);
        }

        /// <summary>
        /// Get the Cluster description from the renderer; one that was never initialized while
        /// the renderer has no classes.
        /// </summary>
        public ClusterPresentationDescription GetData()
        {
            ClusterRendererData data = (ClusterRendererData)Renderer.GetParameter("DATA");
            ClusterPresentationDescription description = new ClusterPresentationDescription();
            if (data.ScaleLimits.Length == 0)
                return description;
            bool constant = MapLayer.HasConstantSymbols;
            description.ClusterColumnKey = data.ColumnID.ToString();
            description.ScaleLimits = data.ScaleLimits;
            description.SymbolColors = data.SymbolColors;
            description.ClusterSymbol = new RgSymbol(ref data.ClusterSymbol);
            description.SinglePointSymbol = new RgSymbol(ref data.SinglePointSymbol);
            description.MinClusterSymbolSize = MapLayer.ToExternalSize(data.MinClusterSymbolSize, constant);
            description.MaxClusterSymbolSize = MapLayer.ToExternalSize(data.MaxClusterSymbolSize, constant);
            description.LabelFont = MapLayer.ToExternalSize(new RgFont(data.LabelFont));
            description.LabelFontScaleFactor = data.LabelFontScaleFactor;
            description.LabelsVisible = data.LabelsVisible;
            description.ScaleLimitForVisibleClusterSymbols = data.ScaleLimitForVisibleClusterSymbols;
            description.MinElementCount = data.MinElementCount;
            description.UseDefaultLegendText = data.AdjustLegendAutomatically;
            description.LegendTitle = data.LegendTitle;
            description.LegendSubTitle = data.LegendSubtitle;
            description.LegendSinglePointSymbolLabel = data.LegendSinglePointSymbolLabel;
            description.LegendClusterSymbolLabel = data.LegendClusterSymbolLabel;
            description.IsInitialized = true;
            return description;
        }

        /// <summary>
        /// True if the clusters count their elements or the cluster column is a numeric column
        /// of the layer.
        /// </summary>
        public bool IsColumnValid()
        {
            string key = GetData().ClusterColumnKey;
            return key == "-2147483648" || (MapLayer.Layer.Columns[key] != null && MapLayer.Layer.Columns[key].IsNumeric);
        }

        /// <summary>
        /// Fills the default legend texts into the description and returns it: as in the other
        /// legends the title names the column (none for element counts) and the subtitle the
        /// layer.
        /// </summary>
        public ClusterPresentationDescription SetDefaultLegendStrings(ClusterPresentationDescription description)
        {
            Column column = MapLayer.Layer.Columns[description.ClusterColumnKey];
            description.LegendTitle = column != null ? column.Name : "";
            description.LegendSubTitle = MapLayer.Layer.Name;
            description.LegendSinglePointSymbolLabel = ApiStrings.ClusterLegend_SinglePointSymbol;
            description.LegendClusterSymbolLabel = ApiStrings.ClusterLegend_ClusterSymbol;
            return description;
        }
    }
}
