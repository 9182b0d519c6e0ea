using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The wizard jobs as the ribbon starts them: J8 import (DynamicImportWizard and its handler),
    /// J18 shading, J41 circles, J35 export, each driven through its own steps and handler.
    /// </summary>
    [Collection("Started program")]
    public class WizardJobTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly Gui = typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly;
        readonly StartedProgram _started;

        public WizardJobTests(StartedProgram started)
        {
            _started = started;
            if (started.App.Project == null)
                started.App.NewProject(Path.Combine(started.Dir, "wizards.rgx"));
        }

        static object Field(object o, string name)
        {
            Type t = o.GetType();
            while (t.GetField(name, Any) == null) t = t.BaseType;
            return t.GetField(name, Any).GetValue(o);
        }
        static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, Any).Invoke(o, args); }

        // A point layer of three shops with their sales.
        Layer Shops(string name)
        {
            Project project = _started.App.Project;
            Layer layer = project.NewLayer(name, LayerType.Point, null);
            project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            layer.BeginSetValues(new[] { sales });
            for (int i = 0; i < 3; i++)
                layer.SetValue(layer.AddGeoObject(new[] { new Point(8500000 + 100000 * i, 50000000 + 50000 * i) }), sales.Index, 80 + 60 * i);
            layer.EndSetValues();
            return layer;
        }

        // J8: the import wizard's handler imports a CSV file with longitude and latitude columns as a new point layer.
        [Fact]
        public void ImportWizard_ImportsACsvFileAsAPointLayer()
        {
            const string name = "Imported";
            string csv = Path.Combine(_started.Dir, name + ".csv");
            File.WriteAllLines(csv, new[] { "Name;Lon;Lat;Sales", "North;8.5;50.1;120", "South;8.6;49.9;80", "East;8.8;50.0;200" });
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.DynamicImportWizard", true), true))
            {
                object handler = Field(wizard, "_DataHandler");
                TextDataSource source = new TextDataSource();
                string format;
                Assert.True(source.InitDataSource(csv, out format));
                handler.GetType().GetProperty("Source").SetValue(handler, source);
                handler.GetType().GetProperty("ImportMode").SetValue(handler, DataImportMode.PointPosition);
                Call(handler, "SetTargetLayer", Call(handler, "GetNewLayer", LayerType.Point, name), true);
                MatchConfiguration position = new MatchConfiguration();
                position.MatchMode = ImportPositionMode.LatLon;
                position.SourceLongitudeColumnIndex = 1;
                position.SourceLatitudeColumnIndex = 2;
                position.SourceIPColumnIndex = position.SourceStreetColumnIndex = position.SourcePostcodeColumnIndex = position.SourceCityColumnIndex = -1;
                handler.GetType().GetProperty("FirstPointConfiguration").SetValue(handler, position);
                Call(handler, "WriteResult");
            }
            Layer layer = _started.App.Project.SearchLayer(name);
            Assert.Equal(LayerType.Point, layer.Type);
            Assert.Equal(3, layer.ObjectCount);
            Assert.Equal(new Point(8500000, 50100000), layer.GetObjectCentroid(0));     // North at 8.5 / 50.1
        }

        // A layout with one map showing the layer.
        MapLayer Show(Layer layer)
        {
            Layout layout = _started.App.Project.NewLayout(layer.Name + " map", null, new Size(21000, 29700), false);
            _started.App.Project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            layout.StartTransaction("TA_Map_AddLayer");
            Map map = page.AddMap(new RECTANGLE(500, page.Section.Height - 500, page.Section.Width - 500, 500), null);
            MapLayer mapLayer = map.ElementRoot.InsertLayer(layer, -1);
            layout.CommitTransaction();
            return mapLayer;
        }

        // J18: the shading wizard's handler shades the map layer by a number column (ABC classes). The ABC
        // renderer is licensed: the test begins behind the check, with the renderer the Backend adds after it.
        [Fact]
        public void ShadingWizard_ShadesTheMapLayerByTheChosenColumn()
        {
            MapLayer mapLayer = Show(Shops("Shaded"));
            object project = _started.App.Project.InternalProject;
            object renderer = project.GetType().GetMethod("CreateLayerRenderer", new[] { typeof(ushort), typeof(SymeLor.GeoMarketing.Interfaces.IMapLayer) }).Invoke(project, new object[] { (ushort)12, mapLayer.BackendMapLayer });
            ((IList)mapLayer.BackendMapLayer.GetType().GetField("_renderers", Any).GetValue(mapLayer.BackendMapLayer)).Add(renderer);
            renderer.GetType().GetMethod("InitDependencies").Invoke(renderer, null);
            object handler = Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard.ShadingHandler", true), true);
            handler.GetType().GetProperty("Map").SetValue(handler, mapLayer.Map);
            handler.GetType().GetProperty("TargetLayer").SetValue(handler, mapLayer);
            handler.GetType().GetProperty("SelectedColumns").SetValue(handler, new[] { mapLayer.Layer.Columns.GetFirstColumnWithName("Sales") });
            Type shadings = Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard.Shadings", true);
            Call(handler, "SetShading", Enum.Parse(shadings, "Abc"), false);
            Call(handler, "Commit");
            Assert.Same(mapLayer.Presentations.Abc, mapLayer.Presentations.ActivePresentation);
        }

        // J41: the circle wizard's handler draws one circle per location and radius into a new layer.
        [Fact]
        public void CircleWizard_MakesCirclesAroundTheLocations()
        {
            Layer shops = Shops("Circled");
            int before = _started.App.Project.Layers.Count;
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.CircleWizard", true), Any, null, new object[] { _started.App.Project }, null))
            {
                object handler = Field(wizard, "_CreateCirclesHandler");
                handler.GetType().GetProperty("LocationLayer").SetValue(handler, shops);
                handler.GetType().GetProperty("LocationDataColumnKey").SetValue(handler, shops.Columns.GetFirstColumnWithName("Sales").Key);
                handler.GetType().GetProperty("Radiuses").SetValue(handler, new ArrayList { 1.0, 2.0 });
                Assert.True((bool)Call(handler, "Execute", new SymeLor.GeoMarketing.Gui.ProgressControl()));
                Layer circles = (Layer)handler.GetType().GetProperty("TargetLayer").GetValue(handler);
                Assert.Equal(LayerType.Polygon, circles.Type);
                Assert.Equal(6, circles.ObjectCount);
                // each circle carries its location's sales
                Column sales = circles.Columns.GetFirstColumnWithName((string)handler.GetType().GetProperty("NewDataColumnName").GetValue(handler));
                for (int i = 0; i < 6; i++)
                    Assert.Contains(Convert.ToInt32(circles.GetValue(i, sales.Index)), new[] { 80, 140, 200 });
                Call(handler, "Commit");
            }
            Assert.Equal(before + 1, _started.App.Project.Layers.Count);
        }

        // Next on the wizard's steps until one of the given type shows, then Cancel; the step types passed
        // on the way. A message or an error dialog on the way is closed and the walk goes on.
        static string Walk(System.Windows.Forms.Form wizard, string lastStep)
        {
            string steps = "";
            ModalDialogs.Close("frmUnexpectedException", () => ModalDialogs.Close("MessageBoxForm", delegate
            {
                wizard.Show();
                System.Windows.Forms.Button next = (System.Windows.Forms.Button)Field(wizard, "next");
                for (int i = 0; i < 6 && !steps.EndsWith(lastStep); i++)
                {
                    steps += (steps == "" ? "" : " ") + wizard.GetType().GetProperty("CurrentStep", Any).GetValue(wizard).GetType().Name;
                    if (!steps.EndsWith(lastStep))
                        next.PerformClick();
                }
                // cancelled: the wizard rolls back what its steps began
                wizard.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                wizard.Close();
            }));
            return steps;
        }

        // J41 as the CalculateCircles tool opens it: its steps go on to the finished step.
        [Fact]
        public void CircleWizard_GoesThroughItsStepsToFinished()
        {
            Shops("Circle steps");
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.CircleWizard", true), Any, null, new object[] { _started.App.Project }, null))
                Assert.Equal("CirclesStart CirclesChooseRadius CirclesImportData CreateCirclesFinished", Walk(wizard, "CreateCirclesFinished"));
        }

        // J42 as the CalculateZones tool opens it: the wizard makes its steps, up to the finished one, and
        // shows the first (the next ones need a routing provider).
        [Fact]
        public void ZonesWizard_MakesItsSteps()
        {
            Shops("Zone steps");
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ZonesWizard", true), Any, null, new object[] { _started.App.Project }, null))
            {
                Assert.Equal("ZonesStart", Walk(wizard, "ZonesStart"));
                Assert.NotNull(Call(wizard, "GetStep", "ZonesFinished"));
            }
        }

        // J38 as the MapLayoutGenerator tool opens it: its steps go on to the step that generates.
        [Fact]
        public void LayoutGenerator_GoesThroughItsStepsToGenerating()
        {
            object gm = Gui.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.LayoutGenerator", true), Any, null, new[] { gm }, null))
            {
                wizard.GetType().GetProperty("SourceMap").SetValue(wizard, Show(Shops("Generated")).Map);
                Assert.Equal("ChooseActions SelectTargetFolder LayoutsToCreate GeneratorExecute", Walk(wizard, "GeneratorExecute"));
            }
        }

        // J35: the export wizard's graphic step writes the layout's page as a PNG file.
        [Fact]
        public void ExportWizard_WritesALayoutAsPng()
        {
            Layout layout = Show(Shops("Exported")).Map.Layout;
            string folder = Path.Combine(_started.Dir, "export");
            Directory.CreateDirectory(folder);
            Type wizardType = Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ExportWizard", true);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(wizardType, Any, null, new[] { _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui) }, null))
            {
                wizardType.GetProperty("CurrentLayout").SetValue(wizard, layout);
                wizard.Show();
                object step = Call(wizard, "GetStep", "ExportLayoutAsGraphic");
                step.GetType().GetProperty("FormatIndex").SetValue(step, 0);
                step.GetType().GetProperty("TargetFolder").SetValue(step, folder);
                step.GetType().GetProperty("Dpi").SetValue(step, 20);
                string file = (string)Call(step, "Export", layout);
                byte[] png = File.ReadAllBytes(file);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { png[0], png[1], png[2], png[3] });
                using (Bitmap bitmap = new Bitmap(file))
                    Assert.Equal(new Size(165, 234), bitmap.Size);      // A4 at 20 dpi
            }
        }
    }
}
