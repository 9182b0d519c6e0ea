using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui.Portfolio
{
    /// <summary>
    /// The two-column histogram the portfolio dialogs (frmPortfolioPresentation,
    /// frmSymbolPortfolioPresentation) preview: MapLayer.CreateHistogram over two columns.
    /// No job opens those dialogs, so the rule is tested through the Api they call.
    /// </summary>
    [Collection("Started program")]
    public class PortfolioHistogramTests
    {
        readonly Project _project;

        public PortfolioHistogramTests(StartedProgram started)
        {
            _project = started.App.Project;
        }

        [Fact]
        public void TwoColumnHistogram_CountsEveryObjectInEqualSteps_TheMaximumInTheLastStep()
        {
            Layer layer = _project.NewLayer("Shops", LayerType.Polygon, null);
            _project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.FloatingPoint, -1, 0);
            Column area = layer.InsertColumn("Area", LayerColumnType.FloatingPoint, -1, 0);
            decimal[] xs = { 0, 1, 2, 3, 4 }, ys = { 10, 10, 20, 30, 40 };
            layer.BeginSetValues(new[] { sales, area });
            for (int i = 0; i < xs.Length; i++)
            {
                int x = 8000000 + 1000 * i, y = 50000000;
                int index = layer.AddGeoObject(new[] { new Point(x, y), new Point(x + 500, y), new Point(x + 500, y + 500), new Point(x, y + 500), new Point(x, y) });
                layer.SetValue(index, sales.Index, xs[i]);
                layer.SetValue(index, area.Index, ys[i]);
            }
            layer.EndSetValues();
            Layout layout = _project.NewLayout("Map", null, new Size(21000, 29700), false);
            _project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            layout.StartTransaction("TA_Map_AddLayer");
            MapLayer mapLayer = page.AddMap(new RECTANGLE(500, page.Section.Height - 500, page.Section.Width - 500, 500), null).ElementRoot.InsertLayer(layer, -1);
            layout.CommitTransaction();

            // x 0..4 in 4 steps of 1, y 10..40 in 2 steps of 15: (4, 40) falls in the last step.
            uint[,] heights = new uint[4, 2];
            decimal xMin, yMin, xMax, yMax;
            mapLayer.CreateHistogram(sales.Key, area.Key, heights, out xMin, out yMin, out xMax, out yMax);

            Assert.Equal(new uint[,] { { 1, 0 }, { 1, 0 }, { 1, 0 }, { 0, 2 } }, heights);
            Assert.Equal(new[] { 0m, 10m, 4m, 40m }, new[] { xMin, yMin, xMax, yMax });
        }
    }
}
