using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J46 location allocation is licensed; the test begins behind the check, at the dialog the
    /// tool opens: Calculate runs LocationAllocationManager and closes the dialog with OK.
    /// </summary>
    [Collection("Started program")]
    public class LocationAllocationTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public LocationAllocationTests(StartedProgram started)
        {
            _started = started;
            started.NewProject();
            // The dialog asks the demand layer for its distance graph; the district facade is made
            // as the Backend's TryLoadDistrict makes it when licensed.
            Backend.Backend backend = (Backend.Backend)started.App.InternalApplication;
            if (backend.DistrictFacade == null)
            {
                Type facade = Assembly.Load("SymeLor.GeoMarketing.District").GetExportedTypes()
                    .Single(t => t.IsClass && typeof(global::SymeLor.GeoMarketing.Interfaces.District.IDistrictFacade).IsAssignableFrom(t));
                typeof(Backend.Backend).GetField("_districtFacade", Any).SetValue(backend, facade.GetMethod("CreateInstance", new[] { typeof(Backend.Backend) }).Invoke(null, new object[] { backend }));
            }
        }

        static object Get(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, Any);
                if (p != null) return p.GetValue(o);
                FieldInfo f = t.GetField(name, Any);
                if (f != null) return f.GetValue(o);
            }
        }

        // The ribbon's CalculateLocationAllocation is enabled by its demand layer, an area layer
        // (it asked for a table layer, which the job does not use, so the tool stayed greyed out).
        [Fact]
        public void CalculateLocationAllocation_IsEnabledWithAnAreaLayer()
        {
            _started.App.Project.NewLayer("Demand", LayerType.Polygon, null).SetSegmentation(true);
            object manager = Assembly.Load("SymeLor.GeoMarketing.Gui").GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            manager.GetType().GetMethod("UpdateToolbarState", Any).Invoke(manager, null);
            Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ribbon = (Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)_started.App.Gui.MdiParent.GetType().GetProperty("UltraToolbar", Any).GetValue(_started.App.Gui.MdiParent);
            Assert.True(ribbon.Tools["CalculateLocationAllocation"].SharedProps.Enabled);
        }

        // Areas of 1 km squares, columns to a row, with the weights in column Pop.
        static Layer Areas(Project project, int[] weights, int columns)
        {
            Layer areas = project.NewLayer("Areas", LayerType.Polygon, null);
            project.LoadResource(areas);
            Column pop = areas.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            areas.BeginSetValues(new[] { pop });
            for (int i = 0; i < weights.Length; i++)
            {
                int x = 8000000 + 10000 * (i % columns), y = 50000000 + 10000 * (i / columns);
                areas.SetValue(areas.AddGeoObject(new[] { new Point(x, y), new Point(x + 10000, y), new Point(x + 10000, y + 10000), new Point(x, y + 10000), new Point(x, y) }), pop.Index, weights[i]);
            }
            areas.EndSetValues();
            areas.SetSegmentation(true);
            return areas;
        }

        // Candidates "C<a>" at the centroids of the areas a.
        static Layer Candidates(Project project, Layer areas, params int[] at)
        {
            Layer candidates = project.NewLayer("Candidates", LayerType.Point, null);
            project.LoadResource(candidates);
            foreach (int a in at)
                candidates.SetValue(candidates.AddGeoObject(new[] { areas.GetObjectCentroid(a) }), candidates.IdColumn.Index, "C" + a);
            return candidates;
        }

        // The dialog after Calculate: two locations by method, weighted by Pop, within limit km,
        // with the demand limit ticked when one is given; its result is OK unless another is given.
        Form Calculate(Project project, Layer candidates, int method, int limit, int demandLimit, DialogResult result = DialogResult.OK)
        {
            Type type = Assembly.Load("SymeLor.GeoMarketing.Gui").GetType("SymeLor.GeoMarketing.Gui.frmLocationAllocation", true);
            Form dialog = (Form)Activator.CreateInstance(type, true);
            Assert.True((bool)type.GetMethod("Initialize", Any, null, new[] { typeof(Project) }, null).Invoke(dialog, new object[] { project }));
            ((ComboBox)Get(dialog, "cbCandidates")).SelectedItem = candidates;
            ((NumericUpDown)Get(dialog, "nudLocationCount")).Value = 2;
            ((ComboBox)Get(dialog, "cbMethod")).SelectedIndex = method;
            ((ComboBox)Get(dialog, "cbWeightCol")).SelectedIndex = 1;
            ((NumericUpDown)Get(dialog, "nudLimit")).Value = limit;
            ((CheckBox)Get(dialog, "cbDemandLimit")).Checked = demandLimit > 0;
            if (demandLimit > 0)
                ((NumericUpDown)Get(dialog, "nudDemandLimit")).Value = demandLimit;
            _started.App.Settings.DistanceDisplayUnits = global::SymeLor.GeoMarketing.Api.GeoLengthUnit.Kilometer;
            // a failing run shows its error in a message box; it is closed so the test ends
            ModalDialogs.Close("MessageBoxForm", () => type.GetMethod("btnCalculate_Click", Any).Invoke(dialog, new object[] { null, EventArgs.Empty }));
            Assert.Equal(result, dialog.DialogResult);
            return dialog;
        }

        // 3 x 3 areas, the south-west and north-east ones weighing 100 and the others 1; candidates
        // at the centroids of areas 0, 2, 4 and 8. By hand, only {0, 8} leaves no 100 away from a
        // location; within 1 km of it lie areas 0, 8 and their east/west neighbours 1 and 7
        // (0.7 km; north/south neighbours are 1.1 km away): 202 of 207.
        [Fact]
        public void Calculate_TwoOfFourCandidates_PicksTheBestPair_WritesLocationAndOwnerLayers()
        {
            Project project = _started.App.Project;
            Layer areas = Areas(project, Enumerable.Range(0, 9).Select(i => i == 0 || i == 8 ? 100 : 1).ToArray(), 3);
            using (Form dialog = Calculate(project, Candidates(project, areas, 0, 2, 4, 8), 0, 1, 0))
            {
                Layer locations = project.Layers[(string)Get(dialog, "FlagLayerKey")];
                Assert.Equal(new[] { "C0", "C8" }, Enumerable.Range(0, locations.ObjectCount).Select(i => locations.GetFormattedValue(i, locations.IdColumn.Index)).OrderBy(s => s));
                Layer owners = areas.OwnerLayer;
                Assert.Equal(2, owners.ObjectCount);
                Assert.Equal(new[] { "C0", "C0", "C8", "C8" }, new[] { 0, 1, 7, 8 }.Select(i => areas.GetFormattedValue(i, areas.OwnerColumn.Index)));
                Assert.Equal(202f / 207f, (float)Get(dialog, "Coverage"), 5);
                double sum = Enumerable.Range(0, 9).Sum(i => (i == 0 || i == 8 ? 100 : 1)
                    * Math.Min(GeometryTools.GeoDistance(areas.GetObjectCentroid(i), areas.GetObjectCentroid(0)), GeometryTools.GeoDistance(areas.GetObjectCentroid(i), areas.GetObjectCentroid(8))));
                Assert.Equal((sum / 207).ToString("N2") + " km", Get(dialog, "AverageDistance"));
            }
        }

        // J46 demand limit: a row of 4 areas weighing 1, 3, 2, 2, candidates at areas 0 and 1, both
        // chosen, limit 4. By hand: 0 to C0 (1) and 1 to C1 (3) first; 2 finds C1 full (5) and goes
        // to C0 (3); 3 fits nowhere (5, 5) and stays uncovered: coverage 6 of 8, average distance
        // 2 * d(2, C0) / 6 (with the limit ignored: 1..3 all owned by C1, coverage 8 of 8).
        [Fact]
        public void Calculate_WithDemandLimit_GivesNoLocationMoreDemandThanTheLimit()
        {
            Project project = _started.App.Project;
            Layer areas = Areas(project, new[] { 1, 3, 2, 2 }, 4);
            using (Form dialog = Calculate(project, Candidates(project, areas, 0, 1), 1, 10, 4))
            {
                Assert.Equal(new[] { "C0", "C1", "C0", "" }, Enumerable.Range(0, 4).Select(i => areas.GetFormattedValue(i, areas.OwnerColumn.Index) ?? ""));
                Assert.Equal(6f / 8f, (float)Get(dialog, "Coverage"), 5);
                Assert.Equal((2 * GeometryTools.GeoDistance(areas.GetObjectCentroid(2), areas.GetObjectCentroid(0)) / 6).ToString("N2") + " km", Get(dialog, "AverageDistance"));
            }
        }

        // J46 over the demand layer's distance graph (its infrastructure) after the table was
        // sorted: 4 x 4 areas, candidates at the south-west and north-east corners; each area off
        // the diagonal between them goes to the corner on its side (the graph's vertices are the
        // areas' unsorted indices, and the sorted index was taken for them: areas went to the far
        // corner).
        [Fact]
        public void Calculate_OverTheDistanceGraphOfASortedTable_AssignsEachAreaToTheNearCorner()
        {
            Project project = _started.App.Project;
            Layer areas = Areas(project, Enumerable.Repeat(1, 16).ToArray(), 4);
            _started.App.InternalApplication.DistrictFacade.CreateBasicDistanceGraph(areas.InternalLayer).Commit();
            Layer candidates = Candidates(project, areas, 0, 15);
            Column order = areas.InsertColumn("Order", LayerColumnType.Integer, -1, 0);
            int[] orders = { 7, 12, 3, 9, 0, 14, 5, 10, 1, 15, 6, 11, 2, 8, 13, 4 };
            areas.BeginSetValues(new[] { order });
            for (int i = 0; i < 16; i++)
                areas.SetValue(i, order.Index, orders[i]);
            areas.EndSetValues();
            areas.SortTable(new[] { order }, ColumnSortMode.Ascending);
            using (Calculate(project, candidates, 0, 10, 0))
            {
                // the areas' column and row (0..3) from their centroids
                Func<int, int> cells = i => (areas.GetObjectCentroid(i).X - 8000000) / 10000 + (areas.GetObjectCentroid(i).Y - 50000000) / 10000;
                Assert.All(Enumerable.Range(0, 16).Where(i => cells(i) != 3), i => Assert.Equal(cells(i) < 3 ? "C0" : "C15", areas.GetFormattedValue(i, areas.OwnerColumn.Index)));
            }
        }

        // J46 demand limit below every weight (4 against 5..8): no object could be assigned, so no
        // owner layer would be made (WriteLayers ended in a null reference with the location layer
        // left in the project). Calculate refuses it with its message and the dialog stays open.
        [Fact]
        public void Calculate_WithADemandLimitNoObjectFitsIn_IsRefusedBeforeAnythingIsWritten()
        {
            Project project = _started.App.Project;
            Layer areas = Areas(project, new[] { 5, 6, 7, 8 }, 4);
            Layer candidates = Candidates(project, areas, 0, 1);
            int layers = project.Layers.Count;
            using (Form dialog = Calculate(project, candidates, 1, 10, 4, DialogResult.None))
            {
                Assert.Equal(layers, project.Layers.Count);
                Assert.Null(areas.OwnerLayer);
            }
        }
    }
}
