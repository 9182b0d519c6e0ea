using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces.District;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.DistrictApi
{
    public partial class DistrictApiTests
    {
        // J54, territory from a column, as the table's context menu runs it behind its licence
        // check (the menu passes the position right of the clicked column): each area goes to the
        // owner named by its value in the column.
        [Fact]
        public void CreateTerritoryFromColumn_MakesAnOwnerPerValueOfThePlainColumn()
        {
            Layer layer = Areas();
            Column rep = Reps(layer);

            Layer owners = layer.CreateTerritoryFromColumn(null, rep.Index + 1);

            Assert.Equal(owners.Key, layer.OwnerLayer.Key);
            Assert.Equal(new[] { "Ann:6", "Bob:5", "Cy:5" }, MemberCounts(owners));
        }

        // J54 on a layer that has territories: the territory goes to a new owner column, which the
        // Backend makes behind its own licence check (that refuses here), so the user's owners
        // keep their members.
        [Fact]
        public void CreateTerritoryFromColumn_KeepsTheTerritoriesTheLayerHas()
        {
            Layer layer = AreasOfTwoOwners();
            Column rep = Reps(layer);

            Assert.Throws<NotSupportedException>(() => layer.CreateTerritoryFromColumn(null, rep.Index + 1));

            Assert.Equal(new[] { "Big:14", "Small:2" }, MemberCounts(layer.OwnerLayer));
        }

        // J54, New Aggregation from the project explorer, behind its licence check: the explorer
        // passes no position (-1), and the new owner column goes to the end of the table.
        [Fact]
        public void NewAggregationFromTheProjectExplorer_PutsTheNewOwnerColumnAtTheEnd()
        {
            Layer layer = AreasOfTwoOwners();
            FieldInfo backend = typeof(Layer).GetField("_backendLayer", Any);
            global::SymeLor.GeoMarketing.Interfaces.ILayer areas = layer.InternalLayer;
            backend.SetValue(layer, new LicensedLayer(areas).GetTransparentProxy());
            Column column;
            try { column = layer.CreateEmptyScenario(-1); }
            finally { backend.SetValue(layer, areas); }

            Assert.Equal(layer.Columns.Count - 1, column.Index);
        }

        // The Backend layer behind its licence check for New Aggregation: its new owner column
        // stands in front of the owner column, as the Backend places it; every other call goes to
        // the layer.
        class LicensedLayer : RealProxy
        {
            readonly global::SymeLor.GeoMarketing.Interfaces.ILayer _layer;
            public LicensedLayer(global::SymeLor.GeoMarketing.Interfaces.ILayer layer) : base(typeof(global::SymeLor.GeoMarketing.Interfaces.ILayer)) { _layer = layer; }
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                try
                {
                    object result = call.MethodName == "CreateEmptyScenario"
                        ? _layer.AddColumn(Enumerable.Range(0, _layer.ColumnCount).First(i => _layer.GetColumn(i) == _layer.OwnerColumn), "Owner", global::SymeLor.GeoMarketing.Shared.ColumnType.String, 50)
                        : call.MethodBase.Invoke(_layer, call.Args);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e) { return new ReturnMessage(e.InnerException, call); }
            }
        }

        // J54, Duplicate Active Aggregation from the table's context menu, behind its licence
        // check: the menu passes the position right of the clicked owner column, and the copy's
        // owner column stands there (the Backend puts it in front of the owner column).
        [Fact]
        public void DuplicateActiveAggregation_PutsTheCopysOwnerColumnRightOfTheClickedColumn()
        {
            Layer layer = AreasOfTwoOwners();
            global::SymeLor.GeoMarketing.Interfaces.ILayer areas = layer.InternalLayer, owners = layer.OwnerLayer.InternalLayer;
            int clicked = Enumerable.Range(0, areas.ColumnCount).Single(i => areas.GetColumn(i) == areas.OwnerColumn);
            FieldInfo backend = typeof(Layer).GetField("_backendLayer", Any);
            // the copy's owner column made where the Backend makes it; the copy answers with it
            Func<global::SymeLor.GeoMarketing.Interfaces.IColumn, object> copyOf = column => new Answering(owners, c => c.MethodName == "get_MemberColumn" ? column : Answering.Forward).GetTransparentProxy();
            backend.SetValue(layer.OwnerLayer, new Answering(owners, call => call.MethodName != "CreateScenarioCopy" ? Answering.Forward
                : copyOf(areas.AddColumn(clicked, "Copy", global::SymeLor.GeoMarketing.Shared.ColumnType.String, 50))).GetTransparentProxy());
            try { layer.OwnerLayer.CloneScenario(null, clicked + 1); }
            finally { backend.SetValue(layer.OwnerLayer, owners); }

            Assert.Equal("Copy", layer.Columns[clicked + 1].Name);
        }

        // A Backend layer whose calls the answer takes (Forward: the layer takes it).
        class Answering : RealProxy
        {
            public static readonly object Forward = new object();
            readonly global::SymeLor.GeoMarketing.Interfaces.ILayer _layer;
            readonly Func<IMethodCallMessage, object> _answer;
            public Answering(global::SymeLor.GeoMarketing.Interfaces.ILayer layer, Func<IMethodCallMessage, object> answer) : base(typeof(global::SymeLor.GeoMarketing.Interfaces.ILayer)) { _layer = layer; _answer = answer; }
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                try
                {
                    object result = _answer(call);
                    return new ReturnMessage(result == Forward ? call.MethodBase.Invoke(_layer, call.Args) : result, null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e) { return new ReturnMessage(e.InnerException, call); }
            }
        }

        // J54 on a layer that is not open, then the layer list removes the territory: the layer
        // saves at once (it is closed) and writes the project's table of contents, which still
        // listed the removed territory with its data deleted (ObjectDisposedException); the project
        // was left half closed.
        [Fact]
        public void RemovingTheTerritoryOfAClosedLayer_LeavesAProjectThatCloses()
        {
            Layer layer = _project.NewLayer("Closed areas", LayerType.Polygon, null);
            for (int x = 8000000; x < 8160000; x += 10000)
                layer.AddGeoObject(new[] { new Point(x, 50000000), new Point(x + 10000, 50000000), new Point(x + 10000, 50010000), new Point(x, 50010000), new Point(x, 50000000) });
            Layer owners = layer.CreateTerritoryFromColumn(null, Reps(layer).Index + 1);

            _project.DeleteResources(new ProjectResource[] { owners }, false);

            Assert.Null(layer.OwnerLayer);
            Assert.True(_app.CloseProject());
        }

        // J57, an owner layer inserted below the territory: the copy of the territory reads its
        // stored renderer back, which its offsets had been written into 6 bytes early
        // (EndOfStreamException), and the half made copy left the project unable to close.
        [Fact]
        public void InsertOwnerLayer_BelowATerritory_AddsALevelAndLeavesAProjectThatCloses()
        {
            Layer layer = Areas();
            Layer owners = layer.CreateTerritoryFromColumn(null, Reps(layer).Index + 1);

            layer.InternalLayer.InsertOwnerLayer(null);

            Assert.Equal(owners.Key, layer.OwnerLayer.OwnerLayer.Key);
            Assert.Equal(new[] { "Ann:6", "Bob:5", "Cy:5" }, MemberCounts(layer.OwnerLayer));
            Assert.True(_app.CloseProject());
        }

        // J57 below a territory the user renamed: the new level takes its name inside the Backend's
        // transaction, before the Api knows it, and the project properties' tree, rebuilt on that
        // event, took the territory for neither a base layer nor one above a known layer.
        [Fact]
        public void InsertOwnerLayer_BelowARenamedTerritory_AddsALevel()
        {
            Layer layer = Areas();
            Layer owners = layer.CreateTerritoryFromColumn(null, Reps(layer).Index + 1);
            owners.Name = "Regions";

            layer.InternalLayer.InsertOwnerLayer(null);

            Assert.Equal(owners.Key, layer.OwnerLayer.OwnerLayer.Key);
        }

        // J51/J54: a second owner layer of the areas takes the next number; the Backend reads the
        // numbers taken as the names' last words, which the string table's name ran into.
        [Fact]
        public void OwnerLayerBelowATerritory_TakesTheNextNumberInItsName()
        {
            Layer layer = Areas();
            Layer owners = layer.CreateTerritoryFromColumn(null, Reps(layer).Index + 1);

            layer.InternalLayer.InsertOwnerLayer(null);

            Assert.Equal(new[] { "Owner layer name 1", "Owner layer name 2" }, new[] { owners.Name, layer.OwnerLayer.Name });
        }

        // J57, the Insert Owner Layer tool on areas whose owners the map shows: it expands the
        // hierarchy, a new owner layer (a copy of the territory) below the owners, shown in the map
        // (it added the shown owner layer to the map a second time).
        [Fact]
        public void InsertOwnerLayerTool_InsertsALevelBelowTheOwners_AndShowsIt()
        {
            Layer layer = OwnersShown();
            Layer owners = layer.OwnerLayer;

            typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { "DistrictInsertOwnerLayer" });

            Assert.Equal(owners.Key, layer.OwnerLayer.OwnerLayer.Key);
            Assert.Equal(new[] { "Big:14", "Small:2" }, MemberCounts(layer.OwnerLayer));
            Assert.True(GuiComponentAccessor.Instance.ActivatedMap.ContainsLayer(layer.OwnerLayer.Key));
        }

        // A text column "Rep" that names Ann, Bob and Cy in turn.
        static Column Reps(Layer layer)
        {
            Column rep = layer.InsertColumn("Rep", LayerColumnType.String, -1);
            layer.BeginSetValues(new[] { rep });
            for (int i = 0; i < 16; i++)
                layer.SetValue(i, rep.Index, new[] { "Ann", "Bob", "Cy" }[i % 3]);
            layer.EndSetValues();
            return rep;
        }

        static string[] MemberCounts(Layer owners)
        {
            return Enumerable.Range(0, owners.ObjectCount).Select(o => owners.GetFormattedValue(o, owners.IdColumn.Index) + ":" + owners.GetMemberKeys(owners.GetObjectKey(o)).Length).OrderBy(n => n).ToArray();
        }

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
        // J55, generate on a point work layer that has a distance graph: the dialog offers no
        // infrastructure data for points, and its box is left unticked (disabled but ticked, the
        // generation used the graph all the same).
        [Fact]
        public void GenerateTool_OnPointsWithADistanceGraph_LeavesTheInfrastructureUnticked()
        {
            Areas();
            Layer locations = Locations();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.WorkLayer = map.MapLayers.Cast<MapLayer>().Single(m => m.Layer.Key == locations.Key);
            ClickTool("DistrictRecalcInfrastructure", "frmRecalcInfrastructure", form => { });
            Assert.True(_app.InternalApplication.DistrictFacade.HasDistanceGraph(locations.InternalLayer));
            bool? enabled = null, ticked = null;

            ClickTool("DistrictGenerate", "frmGenerate", form =>
            {
                CheckBox box = (CheckBox)Get(form, "ckbUseInfrastructure");
                enabled = box.Enabled;
                ticked = box.Checked;
            }, "btnCancel");

            Assert.False(enabled);
            Assert.False(ticked);
        }

            // Owners Big (the first 14 areas, 1050) and Small (the last two, 310).
        Layer AreasOfTwoOwners()
        {
            Layer layer = Areas();
            layer.InternalLayer.CreateOwnerLayer();
            layer.InternalLayer.AggregateObjects(Enumerable.Range(0, 14).Select(i => layer.GetObjectKey(i)).ToArray(), "Big");
            layer.InternalLayer.AggregateObjects(Enumerable.Range(14, 2).Select(i => layer.GetObjectKey(i)).ToArray(), "Small");
            return layer;
        }

        // Three locations named by "Rep": in the south-west, north-east and south-east areas.
        Layer Locations()
        {
            Layer locations = _project.NewLayer("Locations", LayerType.Point, null);
            _project.LoadResource(locations);
            Column rep = locations.InsertColumn("Rep", LayerColumnType.String, -1);
            locations.BeginSetValues(new[] { rep });
            locations.SetValue(locations.AddGeoObject(new[] { new System.Drawing.Point(8005000, 50005000) }), rep.Index, "West");
            locations.SetValue(locations.AddGeoObject(new[] { new System.Drawing.Point(8035000, 50035000) }), rep.Index, "East");
            locations.SetValue(locations.AddGeoObject(new[] { new System.Drawing.Point(8035000, 50005000) }), rep.Index, "South");
            locations.EndSetValues();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.Layout.StartTransaction("TA_Map_AddLayer");
            map.ElementRoot.InsertLayer(locations, -1);
            map.Layout.CommitTransaction();
            return locations;
        }

        static int IndexOf(System.Collections.IList items, string text)
        {
            return items.Cast<object>().ToList().FindIndex(o => o.ToString() == text);
        }

        // J55, generate with locations: the dialog offers the map's point layers, and the owners
        // are named after the customers' column.
        [Fact]
        public void GenerateWithLocationsTool_OffersThePointLayer_AndNamesTheOwnersAfterItsColumn()
        {
            Layer layer = Areas();
            Locations();

            ClickTool("DistrictGenerateWithLocations", "frmGenerateWithLocations", form =>
            {
                Assert.Equal(new[] { "Locations" }, ((ComboBox)Get(form, "cbCustomerLayer")).Items.Cast<object>().Select(o => o.ToString()));
                ListBox columns = (ListBox)Get(form, "lbCustomerColumns");
                columns.SelectedIndex = IndexOf(columns.Items, "Rep");
            }, "btnOK");

            Layer owners = layer.OwnerLayer;
            Assert.Equal(new[] { "East", "South", "West" }, Enumerable.Range(0, owners.ObjectCount).Select(o => owners.GetFormattedValue(o, owners.IdColumn.Index)).OrderBy(n => n));
            Assert.Equal(16, Enumerable.Range(0, owners.ObjectCount).Sum(o => owners.GetMemberKeys(owners.GetObjectKey(o)).Length));
        }

        // J55, generate with locations on a map without a point layer: OK on the dialog, whose
        // customer list is empty, says so and makes no owners (it read the missing customer
        // layer: an error window).
        [Fact]
        public void GenerateWithLocationsTool_WithoutAPointLayer_SaysSo()
        {
            Layer layer = Areas();

            Assert.Equal(2, ModalDialogs.Answer(() => typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { "DistrictGenerateWithLocations" }),
                new System.Collections.Generic.Dictionary<string, Action<Form>> {
                    { "frmGenerateWithLocations", form => form.BeginInvoke(new Action(((Button)Get(form, "btnOK")).PerformClick)) },
                    { "MessageBoxForm", form => form.DialogResult = DialogResult.OK } }));
            Assert.Null(layer.OwnerLayer);
        }

        // J55, generate with radius in a project without a point layer: OK on the dialog, whose
        // location list is empty, says so and makes no owners (it read the key of the missing
        // location layer: an error window).
        [Fact]
        public void GenerateRadiusTool_WithoutAPointLayer_SaysSo()
        {
            Layer layer = Areas();

            Assert.Equal(2, ModalDialogs.Answer(() => typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { "DistrictGenerateRadius" }),
                new System.Collections.Generic.Dictionary<string, Action<Form>> {
                    { "frmGenerateWithRadius", form => form.BeginInvoke(new Action(((Button)Get(form, "btnOk")).PerformClick)) },
                    { "MessageBoxForm", form => form.DialogResult = DialogResult.OK } }));
            Assert.Null(layer.OwnerLayer);
        }

        // J55, generate with the location option on equal values: 16 areas of Pop 100 around 3
        // locations cannot all meet the 10% tolerance (500/500/600); the tool ends by itself with
        // the best assignment, an owner per location, every area in one.
        [Fact]
        public void GenerateTool_WithLocationsOnEqualValues_EndsWithAnOwnerPerLocation()
        {
            Layer layer = Areas();
            int pop = layer.Columns.GetFirstColumnWithName("Pop").Index;
            layer.BeginSetValues(new[] { layer.Columns[pop] });
            for (int i = 0; i < 16; i++)
                layer.SetValue(i, pop, 100);
            layer.EndSetValues();
            Locations();

            ClickTool("DistrictGenerate", "frmGenerate", form =>
            {
                ((RadioButton)Get(form, "rbLocationLayer")).Checked = true;
                ((FarPoint.Win.Spread.SheetView)Get(form, "fpSpread1_Sheet1")).Cells[0, 0].Value = true;
            });

            Layer owners = layer.OwnerLayer;
            Assert.Equal(new[] { 5, 5, 6 }, Enumerable.Range(0, owners.ObjectCount).Select(o => owners.GetMemberKeys(owners.GetObjectKey(o)).Length).OrderBy(n => n));
        }

        // OK on the tool's dialog (filled first, if asked), the question answered, then Cancel on
        // the dialog that stayed open: the steps that came about (3 when OK was refused)
        int RefusedOk(string tool, string dialog, DialogResult answer, Action<Form> fill = null)
        {
            int step = 0;
            Form shown = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                if (step == 0 && form.GetType().Name == dialog)
                {
                    if (fill != null)
                        fill(form);
                    (shown = form).BeginInvoke(new Action(((Button)Get(form, "btnOk")).PerformClick));
                }
                else if (step == 1 && form.GetType().Name == "MessageBoxForm")
                    form.DialogResult = answer;
                else if (step == 2 && form.GetType().Name == dialog)
                    form.DialogResult = DialogResult.Cancel;
                else
                    return;
                step++;
            };
            timer.Start();
            try
            {
                typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { tool });
            }
            finally
            {
                timer.Dispose();
                // a tool may leave its dialog to the finalizer, which lays out the closed main window
                if (shown != null)
                    shown.Dispose();
            }
            return step;
        }

        // J55, Generate with no column ticked asks whether to generate without one: No keeps the
        // dialog open and generates nothing (Mono closes the dialog on OK's DialogResult, before
        // the OK button's Click, which asked).
        [Fact]
        public void GenerateTool_WithoutAColumn_AnsweredNo_KeepsTheDialogOpen()
        {
            Layer layer = Areas();
            Assert.Equal(3, RefusedOk("DistrictGenerate", "frmGenerate", DialogResult.No));
            Assert.Null(layer.OwnerLayer);
        }

        // J55, the wizard with locations: 16 areas by object count around 3 locations never all
        // meet their targets; the generation ends by itself once 10 s pass without a better
        // assignment and keeps the best one, 5/5/6 (Cancel is pressed only if it still runs after
        // 25 s, before the fixture closes a dialog left open for 30 s).
        [Fact]
        public void GenerateWizardWithLocations_EndsByItself_WithTheBestAssignment()
        {
            Layer layer = Areas();
            layer.SetSegmentation(true);
            Locations();
            string last = null;
            DateTime finishClicked = DateTime.MaxValue;
            bool cancelled = false;
            Timer next = new Timer { Interval = 100 };
            next.Tick += (s, e) =>
            {
                Form wizard = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (wizard == null)
                    return;
                if (wizard.GetType().Name != "DistrictWizard")
                {
                    wizard.DialogResult = DialogResult.Cancel;
                    return;
                }
                object step = Get(wizard, "CurrentStep");
                if (last == step.GetType().Name)
                {
                    if (last == "Execute" && !cancelled && DateTime.Now > finishClicked.AddSeconds(25))
                    {
                        cancelled = true;
                        ((Button)Get(wizard, "cancel")).PerformClick();
                    }
                    return;
                }
                last = step.GetType().Name;
                if (last == "ChooseBaseLayer")
                    ((ComboBox)Get(step, "cbBaseLayer")).SelectedItem = layer;
                if (last == "ChooseAction")
                    ((RadioButton)Get(step, "rbGenerateLocations")).Checked = true;
                if (last == "Execute")
                    finishClicked = DateTime.Now;
                wizard.BeginInvoke(new Action(((Button)Get(wizard, "next")).PerformClick));
            };
            next.Start();
            try
            {
                typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { "DistrictGenerateWizard" });
            }
            finally
            {
                next.Dispose();
            }

            Assert.False(cancelled);
            Layer owners = layer.OwnerLayer;
            Assert.Equal(new[] { 5, 5, 6 }, Enumerable.Range(0, owners.ObjectCount).Select(o => owners.GetMemberKeys(owners.GetObjectKey(o)).Length).OrderBy(n => n));
        }

        // J56, optimize: it runs until the status bar's cancel button ends it, and keeps the
        // best assignment found: both owners end near 680.
        [Fact]
        public void OptimizeTool_RunsUntilTheStatusBarsCancel_AndLeavesBalancedOwners()
        {
            Layer layer = AreasOfTwoOwners();
            System.Collections.Generic.List<string> unworkable = null;
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager").GetProperty("Instance", Any).GetValue(null);
            Timer cancel = new Timer { Interval = 3000 };
            cancel.Tick += (s, e) =>
            {
                cancel.Stop();
                gm.GetType().GetMethod("Handle_StatusBar_Cancel", Any).Invoke(gm, new object[] { null, EventArgs.Empty });
            };
            cancel.Start();
            try
            {
                ClickTool("DistrictOptimize", "frmOptimize", form =>
                {
                    ((CheckBox)Get(form, "ckbAdvanced")).Checked = true;
                    unworkable = Workable.Problems(form);
                    ((FarPoint.Win.Spread.SheetView)Get(form, "fpSpread1_Sheet1")).Cells[0, 0].Value = true;
                });
            }
            finally
            {
                cancel.Dispose();
            }

            Assert.Empty(unworkable);
            Layer owners = layer.OwnerLayer;
            int pop = layer.Columns.GetFirstColumnWithName("Pop").Index;
            int[] sums = Enumerable.Range(0, owners.ObjectCount).Select(o => owners.GetMemberKeys(owners.GetObjectKey(o)).Sum(k => Convert.ToInt32(layer.GetValue(layer.GetObjectIndex(k), pop)))).ToArray();
            Assert.Equal(1360, sums.Sum());
            Assert.All(sums, v => Assert.InRange(v, 680 * 0.85, 680 * 1.15));
        }

        // J56, Optimize on a work layer that has no districts yet says so, as Suggestions does (its
        // dialog read the owner layer's columns: an error window).
        [Fact]
        public void OptimizeTool_OnALayerWithoutOwners_SaysThereIsNoOwnerLayer()
        {
            Areas();
            Assert.Equal(1, ModalDialogs.Close("MessageBoxForm", () => typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { "DistrictOptimize" })));
        }

        // J56, Optimize on areas whose first number column sums below zero: the dialog opens with
        // its disruption cap at 0 (a fifth of the negative average per owner was out of range and
        // the dialog failed in its constructor: an error window).
        [Fact]
        public void OptimizeTool_WithANegativeFirstColumn_OpensTheDialogWithACapOfZero()
        {
            Layer layer = AreasOfTwoOwners();
            Column change = layer.InsertColumn("Change", LayerColumnType.Integer, 0, 0);
            layer.BeginSetValues(new[] { change });
            for (int i = 0; i < layer.ObjectCount; i++)
                layer.SetValue(i, change.Index, -10);
            layer.EndSetValues();
            decimal? cap = null;

            ClickTool("DistrictOptimize", "frmOptimize", form => cap = ((NumericUpDown)Get(form, "numericUpDown1")).Value, "btnCancel");

            Assert.Equal(0m, cap);
        }

        // J56, Optimize with no column ticked asks whether to go on without one: No keeps the
        // dialog open and nothing runs (Mono closes the dialog on OK's DialogResult, before the OK
        // button's Click, which asked).
        [Fact]
        public void OptimizeTool_WithoutAColumn_AnsweredNo_KeepsTheDialogOpen()
        {
            Layer layer = AreasOfTwoOwners();
            Assert.Equal(3, RefusedOk("DistrictOptimize", "frmOptimize", DialogResult.No));
            Assert.Equal(new[] { "Big:14", "Small:2" }, MemberCounts(layer.OwnerLayer));
        }

        // J56, Split and merge the selected owners with no column ticked asks whether to go on
        // without one: No keeps the dialog open and the owners stay as they are (asked in OK's
        // Click, after Mono had closed the dialog, the split ran all the same).
        [Fact]
        public void SplitMergeTool_WithoutAColumn_AnsweredNo_KeepsTheDialogOpen()
        {
            Layer layer = AreasOfTwoOwners();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.WorkLayer = map.ElementRoot.InsertLayer(layer.OwnerLayer, -1);
            layer.OwnerLayer.SelectAll(true);
            Assert.Equal(3, RefusedOk("DistrictSplitMerge", "frmSplitMerge", DialogResult.No, form => ((NumericUpDown)Get(form, "nudRegionCount")).Value = 3));
            Assert.Equal(new[] { "Big:14", "Small:2" }, MemberCounts(layer.OwnerLayer));
        }

        // J56, Optimize with no column, answered Yes: it balances the owners' area counts, which
        // owners of 4, 4 and 8 areas never meet within 10% (5/5/6); the area passed back and forth
        // kept it running; it ends by itself 10 s after its best assignment and keeps that (the
        // status bar's cancel is pressed only if it still runs after 25 s).
        [Fact]
        public void OptimizeTool_WithoutAColumn_AnsweredYes_EndsByItself()
        {
            Layer layer = Areas();
            layer.InternalLayer.CreateOwnerLayer();
            foreach (var owner in new[] { new { Name = "A", From = 0, Count = 4 }, new { Name = "B", From = 4, Count = 4 }, new { Name = "C", From = 8, Count = 8 } })
                layer.InternalLayer.AggregateObjects(Enumerable.Range(owner.From, owner.Count).Select(i => layer.GetObjectKey(i)).ToArray(), owner.Name);
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager").GetProperty("Instance", Any).GetValue(null);
            DateTime clicked = DateTime.Now;
            bool cancelled = false;
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form != null && form.GetType().Name == "frmOptimize")
                    form.BeginInvoke(new Action(((Button)Get(form, "btnOk")).PerformClick));
                else if (form != null && form.GetType().Name == "MessageBoxForm")
                    form.DialogResult = DialogResult.Yes;
                else if (form == null && !cancelled && DateTime.Now > clicked.AddSeconds(25))
                {
                    cancelled = true;
                    gm.GetType().GetMethod("Handle_StatusBar_Cancel", Any).Invoke(gm, new object[] { null, EventArgs.Empty });
                }
            };
            answer.Start();
            try
            {
                typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { "DistrictOptimize" });
            }
            finally
            {
                answer.Dispose();
            }

            Assert.False(cancelled);
            Assert.Equal(new[] { "A:5", "B:5", "C:6" }, MemberCounts(layer.OwnerLayer));
        }

        // J56, optimize with the column ticked, 3 owners of a 3 x 3 grid (a row each): an area
        // passed back and forth left the owner values a little nearer their targets each time by
        // rounding alone, each counted as a better assignment, and the run never ended; it ends by
        // itself 10 s after its best assignment (the status bar's cancel is pressed only if it
        // still runs after 25 s).
        [Fact]
        public void OptimizeTool_WithAColumn_EndsByItself()
        {
            Layer layer = Areas(3);
            layer.InternalLayer.CreateOwnerLayer();
            foreach (string owner in new[] { "A", "B", "C" })
                layer.InternalLayer.AggregateObjects(Enumerable.Range(3 * (owner[0] - 'A'), 3).Select(i => layer.GetObjectKey(i)).ToArray(), owner);
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager").GetProperty("Instance", Any).GetValue(null);
            bool cancelled = false;
            Timer cancel = new Timer { Interval = 25000 };
            cancel.Tick += (s, e) =>
            {
                cancel.Stop();
                cancelled = true;
                gm.GetType().GetMethod("Handle_StatusBar_Cancel", Any).Invoke(gm, new object[] { null, EventArgs.Empty });
            };
            cancel.Start();
            try
            {
                ClickTool("DistrictOptimize", "frmOptimize", form => ((FarPoint.Win.Spread.SheetView)Get(form, "fpSpread1_Sheet1")).Cells[0, 0].Value = true);
            }
            finally
            {
                cancel.Dispose();
            }

            Assert.False(cancelled);
            Assert.Equal(new[] { "A:4", "B:3", "C:2" }, MemberCounts(layer.OwnerLayer));
        }

        // J57, Set owner names with no point layer checked says to check one and keeps the dialog
        // open: the owners keep their names (checked in OK's Click, after Mono had closed the
        // dialog, every owner was renamed by the pattern all the same).
        [Fact]
        public void SetOwnerNamesTool_WithNoLayerChecked_KeepsTheDialogOpenAndTheNames()
        {
            Layer layer = AreasOfTwoOwners();
            Locations();
            Assert.Equal(3, RefusedOk("DistrictSetOwnerNames", "frmSetOwnerNames", DialogResult.OK));
            Assert.Equal(new[] { "Big:14", "Small:2" }, MemberCounts(layer.OwnerLayer));
        }

        // J57, Best locations with no column ticked asks whether to go on without one: No keeps
        // the dialog open and no layer of locations is made (asked in OK's Click, after Mono had
        // closed the dialog, the locations were written all the same).
        [Fact]
        public void BestLocationsTool_WithoutAColumn_AnsweredNo_KeepsTheDialogOpen()
        {
            AreasOfTwoOwners();
            int layers = _project.Layers.Count;
            Assert.Equal(3, RefusedOk("DistrictBestLocations", "frmBestLocations", DialogResult.No));
            Assert.Equal(layers, _project.Layers.Count);
        }

        // J57, substitutes: each area gets the nearest location other than its owner's.
        [Fact]
        public void SubstitutesTool_WritesTheNearestOtherLocationOfEachArea()
        {
            Layer layer = Areas();
            Layer locations = Locations();
            Type managerType = Assembly.Load("SymeLor.GeoMarketing.DistrictApi").GetType("SymeLor.GeoMarketing.DistrictApi.DistrictManager");
            managerType.GetMethod("GenerateFromPoints").Invoke(managerType.GetProperty("Instance").GetValue(null), new object[] { layer, locations, locations.Columns.GetFirstColumnWithName("Rep").Key, null, null, false });

            ClickTool("DistrictSubstitutes", "frmSubstitutes", form =>
            {
                Assert.Equal(new[] { "Locations" }, ((ComboBox)Get(form, "cbLayer")).Items.Cast<object>().Select(o => o.ToString()));
                ComboBox columns = (ComboBox)Get(form, "cbColumn");
                columns.SelectedIndex = IndexOf(columns.Items, "Rep");
                ((NumericUpDown)Get(form, "nudSubstitutes")).Value = 1;
            });

            Column substitute = layer.Columns[layer.Columns.Count - 1];
            int owner = layer.OwnerColumn.Index;
            // the south-west area belongs to West; South is nearer to it than East
            Assert.Equal("West", layer.GetFormattedValue(0, owner));
            Assert.Equal("South", layer.GetFormattedValue(0, substitute.Index));
            Assert.All(Enumerable.Range(0, 16), i => Assert.NotEqual(layer.GetFormattedValue(i, owner), layer.GetFormattedValue(i, substitute.Index)));
        }

        // J57, substitutes in a project without a point layer: OK on the dialog, whose location
        // list is empty, says so and adds no column (the substitute columns were made, then the
        // missing location layer threw: an error window and an empty column left behind).
        [Fact]
        public void SubstitutesTool_WithoutAPointLayer_AddsNoColumn()
        {
            Layer layer = Areas();
            int columns = layer.Columns.Count;

            ClickTool("DistrictSubstitutes", "frmSubstitutes", form => { });

            Assert.Equal(columns, layer.Columns.Count);
        }

        // J55-J57: the plug-in registers Generate, Optimize, Split/merge, the lock tools and others
        // for an open document or map window; they are enabled while a map with a polygon work
        // layer is shown.
        [Fact]
        public void ToolForAnOpenDocumentOrMapWindow_IsEnabledWhileAMapWithAPolygonWorkLayerIsShown()
        {
            ICustomMenu menu = GuiComponentAccessor.Instance.Menu.CreateCustomMenu(DistrictGuid);
            menu.AddTool("DistrictGenerate", CustomToolType.ButtonTool, MenuToolState.DocumentOpen | MenuToolState.EditorWindowOpen);
            GuiComponentAccessor.Instance.Menu.AddCustomMenu(menu);
            UltraToolbarsManager ribbon = (UltraToolbarsManager)GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("UltraToolbar", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            try
            {
                Areas();

                Assert.True(ribbon.Tools[DistrictGuid + "|DistrictGenerate"].SharedProps.Enabled);
            }
            finally
            {
                GuiComponentAccessor.Instance.Menu.RemoveCustomMenu(menu);
            }
        }

        // J57, suggestions: the window shows its map and the chart of each owner's column value in
        // percent of its target, and closing it gives the main window's tools back.
        [Fact]
        public void SuggestionsTool_ShowsTheMapAndTheOwnersPercentOfTarget_AndClosingGivesTheToolsBack()
        {
            Layer layer = AreasOfTwoOwners();
            // the plug-in's menu as CreateDistrictMenu makes it past its licence check
            Type managerType = Assembly.Load("SymeLor.GeoMarketing.DistrictApi").GetType("SymeLor.GeoMarketing.DistrictApi.DistrictManager");
            object controller = Get(managerType.GetProperty("Instance").GetValue(null), "_GuiController");
            ICustomMenu menu = GuiComponentAccessor.Instance.Menu.CreateCustomMenu(DistrictGuid);
            foreach (string key in new[] { "DistrictGenerate", "DistrictGenerateRadius", "DistrictGenerateWithLocations", "DistrictLock", "DistrictLockMenu", "DistrictOptimize", "DistrictSplitMerge", "DistrictSuggestions",
                "DistrictUnlock", "DistrictUnlockAll", "DistrictRegionReport", "DistrictBestLocations", "DistrictSetOwnerNames", "DistrictGenerateMaxValue", "DistrictInsertOwnerLayer", "DistrictRecalcInfrastructure", "DistrictSubstitutes" })
                menu.AddTool(key, CustomToolType.ButtonTool, MenuToolState.All);
            controller.GetType().GetField("_DistrictMenu", Any).SetValue(controller, menu);
            UltraToolbarsManager ribbon = (UltraToolbarsManager)GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("UltraToolbar", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            bool lockedWhileOpen, mapAndChartShown;
            double[] percents;
            try
            {
                typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { "DistrictSuggestions" });
                using (Form suggestions = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmSuggestions"))
                {
                    lockedWhileOpen = !ribbon.Tools["FileNewProject"].SharedProps.Enabled;
                    mapAndChartShown = ((Control)Get(suggestions, "layoutControl1")).Visible && ((Control)Get(suggestions, "ultraChart1")).Visible;
                    IDistrictSuggestionList list = (IDistrictSuggestionList)Get(suggestions, "_SuggestionList");
                    Layer owners = layer.OwnerLayer;
                    percents = Enumerable.Range(0, owners.ObjectCount).Select(o => list.GetOwnerValue(owners.GetObjectKey(o), 0) / list.GetOwnerTarget(owners.GetObjectKey(o), 0) * 100).ToArray();
                    suggestions.Close();
                }
            }
            finally
            {
                controller.GetType().GetField("_DistrictMenu", Any).SetValue(controller, null);
                GuiComponentAccessor.Instance.Menu.RemoveCustomMenu(menu);
            }

            Assert.True(lockedWhileOpen);
            Assert.True(mapAndChartShown);
            Assert.True(ribbon.Tools["FileNewProject"].SharedProps.Enabled);
            // 1360 / 2 = 680 is each owner's target
            Assert.Equal(new[] { Math.Round(1050 * 100.0 / 680, 6), Math.Round(310 * 100.0 / 680, 6) }, percents.Select(p => Math.Round(p, 6)));
        }

        // J57, suggestions: OK in its options rebuilds the chart on the same axis range, 30 to 170 %
        // for owners at 154 % and 46 % of target (each rebuild widened it by another band on both
        // sides: 20 to 180 %, then 10 to 190 %).
        [Fact]
        public void SuggestionsOptions_OK_RebuildsTheChartOnTheSameAxisRange()
        {
            AreasOfTwoOwners();
            Type managerType = Assembly.Load("SymeLor.GeoMarketing.DistrictApi").GetType("SymeLor.GeoMarketing.DistrictApi.DistrictManager");
            object controller = Get(managerType.GetProperty("Instance").GetValue(null), "_GuiController");
            ICustomMenu menu = GuiComponentAccessor.Instance.Menu.CreateCustomMenu(DistrictGuid);
            foreach (string key in new[] { "DistrictGenerate", "DistrictGenerateRadius", "DistrictGenerateWithLocations", "DistrictLock", "DistrictLockMenu", "DistrictOptimize", "DistrictSplitMerge", "DistrictSuggestions",
                "DistrictUnlock", "DistrictUnlockAll", "DistrictRegionReport", "DistrictBestLocations", "DistrictSetOwnerNames", "DistrictGenerateMaxValue", "DistrictInsertOwnerLayer", "DistrictRecalcInfrastructure", "DistrictSubstitutes" })
                menu.AddTool(key, CustomToolType.ButtonTool, MenuToolState.All);
            controller.GetType().GetField("_DistrictMenu", Any).SetValue(controller, menu);
            var ranges = new System.Collections.Generic.List<string>();
            try
            {
                typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { "DistrictSuggestions" });
                using (Form suggestions = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmSuggestions"))
                {
                    object axis = Get(Get(Get(suggestions, "ultraChart1"), "Axis"), "Y");
                    ranges.Add(Get(axis, "RangeMin") + "-" + Get(axis, "RangeMax"));
                    for (int i = 0; i < 2; i++)
                    {
                        ModalDialogs.Answer(((Button)Get(suggestions, "btnOptions")).PerformClick,
                            new System.Collections.Generic.Dictionary<string, Action<Form>> { { "frmSuggestionPreferences", form => ((Button)Get(form, "btnOk")).PerformClick() } });
                        ranges.Add(Get(axis, "RangeMin") + "-" + Get(axis, "RangeMax"));
                    }
                    suggestions.Close();
                }
            }
            finally
            {
                controller.GetType().GetField("_DistrictMenu", Any).SetValue(controller, null);
                GuiComponentAccessor.Instance.Menu.RemoveCustomMenu(menu);
            }

            Assert.Equal(new[] { "30-170", "30-170", "30-170" }, ranges);
        }

        // J58, the region report: "Finish now" on its first step writes the report with the
        // settings of the later steps as they stand, on a map placed on the page and on the
        // default map.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RegionReportTool_FinishNowOnTheFirstStep_WritesTheHtmlReport(bool defaultMap)
        {
            Layer layer = AreasOfTwoOwners();
            // The default map of a new project, maximized as full screen mapping shows it: its
            // Rectangle is the window's, wider than the page.
            if (defaultMap)
            {
                GuiComponentAccessor.Instance.CreateDefaultMap();
                GuiComponentAccessor.Instance.ActivatedLayoutControl.MaximizeActiveMap(true);
            }
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.Layout.StartTransaction("TA_Map_AddLayer");
            map.ElementRoot.InsertLayer(layer.OwnerLayer, -1);
            map.Layout.CommitTransaction();
            // a point layer in the map brings the report's location step in
            Locations();
            string folder = Path.Combine(_started.Dir, "report-" + Guid.NewGuid().ToString("N"));

            ClickTool("DistrictRegionReport", "DistrictReportWizard", form =>
            {
                object step = Get(form, "CurrentStep");
                ((TextBox)Get(step, "tbPath")).Text = folder;
                ((RadioButton)Get(step, "rbHTML")).Checked = true;
            }, "finishNow");

            string index = File.ReadAllText(Path.Combine(folder, "index.html"));
            Assert.Contains("Big", index);
            Assert.Contains("Small", index);
            Assert.True(File.Exists(Path.Combine(folder, "map.png")));
            Assert.True(File.Exists(Path.Combine(folder, "chart.png")));
            Assert.True(File.Exists(Path.Combine(folder, "report.css")));
            for (int i = 0; i < layer.OwnerLayer.ObjectCount; i++)
                Assert.True(File.Exists(Path.Combine(folder, "region_" + layer.OwnerLayer.GetObjectKey(i), "map.png")));
        }

        // J58, the core District tab's Report District, which the QuickStart's district report
        // clicks too: it is enabled once the shown layer has owners, and its click, through the
        // Gui's tool dispatch, runs the district's report wizard, which writes the report. The
        // plug-in joins the click where the District feature is on, as its menu: begun behind
        // that check, the join is made here as CreateDistrictMenu makes it.
        [Fact]
        public void CoreReportDistrictTool_IsEnabledByTheOwners_AndWritesTheDistrictReport()
        {
            Layer layer = OwnersShown();
            UltraToolbarsManager ribbon = (UltraToolbarsManager)GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("UltraToolbar", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            string folder = Path.Combine(_started.Dir, "report-" + Guid.NewGuid().ToString("N"));
            object controller = Get(Assembly.Load("SymeLor.GeoMarketing.DistrictApi").GetType("SymeLor.GeoMarketing.DistrictApi.DistrictManager").GetProperty("Instance").GetValue(null), "_GuiController");
            GuiComponentAccessor.RegioToolClickHandler join = (GuiComponentAccessor.RegioToolClickHandler)Delegate.CreateDelegate(typeof(GuiComponentAccessor.RegioToolClickHandler), controller, "Handle_GuiComponentAccessor_RegioToolClick");
            GuiComponentAccessor.Instance.RegioToolClick += join;
            try
            {
                Assert.True(ribbon.Tools["ReportDistrict"].SharedProps.Enabled);
                Assert.Equal(1, ModalDialogs.Answer(() => GuiComponentAccessor.Instance.ToolClick("ReportDistrict"), new System.Collections.Generic.Dictionary<string, Action<Form>> { { "DistrictReportWizard", form =>
                {
                    object step = Get(form, "CurrentStep");
                    ((TextBox)Get(step, "tbPath")).Text = folder;
                    ((RadioButton)Get(step, "rbHTML")).Checked = true;
                    form.BeginInvoke(new Action(((Button)Get(form, "finishNow")).PerformClick));
                } } }));
            }
            finally
            {
                GuiComponentAccessor.Instance.RegioToolClick -= join;
            }

            string index = File.ReadAllText(Path.Combine(folder, "index.html"));
            Assert.Contains("Big", index);
            Assert.Contains("Small", index);
        }

        // J58 without the District feature: the core's Report District and Report Layer
        // Statistics are hidden, and their clicks (the QuickStart's reports click them) open
        // neither the district report wizard nor the statistics report's folder dialog.
        [Fact]
        public void CoreDistrictReportTools_WithoutTheDistrictFeature_DoNothing()
        {
            OwnersShown();

            Assert.Equal(0, ModalDialogs.Answer(() =>
            {
                GuiComponentAccessor.Instance.ToolClick("ReportDistrict");
                GuiComponentAccessor.Instance.ToolClick("ReportLayerStatistics");
            }, new System.Collections.Generic.Dictionary<string, Action<Form>> { { "DistrictReportWizard", form => form.Close() }, { "DialogForm", form => form.Close() } }));
        }

        // J58, the report at the folder the wizard offers, the default export folder: built with
        // Windows separators, it reached the image library unmapped, so the chart was not written
        // and the report stopped after the map.
        [Fact]
        public void RegionReportTool_AtTheOfferedFolder_WritesTheWholeReport()
        {
            Layer layer = OwnersShown();
            string app = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), SymeLor.GeoMarketing.Shared.AppConfig.ApplicationName), folder = null;
            bool existed = Directory.Exists(app);
            try
            {
                ClickTool("DistrictRegionReport", "DistrictReportWizard", form =>
                {
                    object step = Get(form, "CurrentStep");
                    folder = ((TextBox)Get(step, "tbPath")).Text;
                    ((RadioButton)Get(step, "rbHTML")).Checked = true;
                }, "finishNow");

                Assert.True(File.Exists(Path.Combine(folder, "chart.png")));
                Assert.True(File.Exists(Path.Combine(folder, "report.css")));
                Assert.True(File.Exists(Path.Combine(folder, "region_" + layer.OwnerLayer.GetObjectKey(0), "index.html")));
            }
            finally
            {
                if (!existed && Directory.Exists(app))
                    Directory.Delete(app, true);
            }
        }

        // J58, the wizard's last step says the report is finished with its progress bar full (it
        // stood at the start of the last owner: 1 of 2).
        [Fact]
        public void RegionReportTool_WhenTheReportIsFinished_ShowsItsProgressFull()
        {
            OwnersShown();
            Form wizard = null;
            ClickTool("DistrictRegionReport", "DistrictReportWizard", form =>
            {
                object step = Get(wizard = form, "CurrentStep");
                ((TextBox)Get(step, "tbPath")).Text = Path.Combine(_started.Dir, "finished");
                ((RadioButton)Get(step, "rbHTML")).Checked = true;
            }, "finishNow");

            ProgressBar bar = (ProgressBar)Get(Get(wizard, "CurrentStep"), "pbProgress");
            Assert.Equal(bar.Maximum, bar.Value);
        }

        // The areas of two owners, their owner layer shown in the activated map.
        Layer OwnersShown()
        {
            Layer layer = AreasOfTwoOwners();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.Layout.StartTransaction("TA_Map_AddLayer");
            map.ElementRoot.InsertLayer(layer.OwnerLayer, -1);
            map.Layout.CommitTransaction();
            return layer;
        }
    }
}
