using System;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces.District;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.DistrictApi
{
    public partial class DistrictApiTests
    {
        // J55, generate with maximum values: the owners grow until the checked column reaches its
        // maximum, so every area is in an owner and no owner holds more than the maximum.
        [Fact]
        public void GenerateMaxValueTool_FillsOwnersUpToTheMaximumOfTheColumn()
        {
            Layer layer = Areas();

            ClickTool("DistrictGenerateMaxValue", "frmGenerateMaxValue", form =>
            {
                DataGridViewRow pop = ((DataGridView)Get(form, "dgvColumns")).Rows[0];
                pop.Cells[0].Value = true;
                pop.Cells[2].Value = 400.0;
            });

            Layer owners = layer.OwnerLayer;
            int pop = layer.Columns.GetFirstColumnWithName("Pop").Index;
            var values = Enumerable.Range(0, layer.ObjectCount).ToDictionary(i => layer.GetObjectKey(i), i => Convert.ToInt32(layer.GetValue(i, pop)));
            int[] sums = Enumerable.Range(0, owners.ObjectCount).Select(o => owners.GetMemberKeys(owners.GetObjectKey(o)).Sum(k => values[k])).ToArray();
            Assert.Equal(1360, sums.Sum());
            Assert.All(sums, s => Assert.InRange(s, 1, 400));
        }

        // J57, recalculate infrastructure: without routing data the base layer's distance graph
        // joins neighbouring areas, and it is stored with the layer as one connected graph.
        [Fact]
        public void RecalcInfrastructureTool_StoresAConnectedDistanceGraphWithTheLayer()
        {
            Layer layer = Areas();
            IDistrictFacade facade = _app.InternalApplication.DistrictFacade;
            Assert.False(facade.HasDistanceGraph(layer.InternalLayer));

            ClickTool("DistrictRecalcInfrastructure", "frmRecalcInfrastructure", form => { });

            Assert.True(facade.HasDistanceGraph(layer.InternalLayer));
            IDistanceGraph graph = facade.LoadDistanceGraph(layer.InternalLayer);
            Assert.Equal(1, graph.CalcGraphComponentCount());
            Assert.Equal(16, Enumerable.Range(0, 16).Count(i => graph.GetEdges(graph.GetVertexID(i)).Count > 0));
        }
    }
}
