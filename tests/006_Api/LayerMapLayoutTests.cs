using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Api
{
    /// <summary>
    /// Layers, map layers and layouts through the Api, as the Gui drives them (MapControl's new
    /// layer, GuiManager's new project map, the table's values), on a project of the started
    /// application.
    /// </summary>
    [Collection("Started program")]
    public class LayerMapLayoutTests : IDisposable
    {
        readonly RegioApplication _app;
        readonly Project _project;
        readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public LayerMapLayoutTests(StartedProgram started)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            _app = started.App;
            _project = _app.NewProject(Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
        }

        public void Dispose()
        {
            _app.CloseProject();
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        // A polygon layer "Shops" with a text and a numeric column and two squares.
        Layer Shops()
        {
            Layer layer = _project.NewLayer("Shops", LayerType.Polygon, null);
            _project.LoadResource(layer);
            Column name = layer.InsertColumn("Name", LayerColumnType.String, -1, 20);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.FloatingPoint, -1, 0);
            sales.DecimalPlaces = 2;
            layer.BeginSetValues(new[] { name, sales });
            for (int i = 0; i < 2; i++)
            {
                int x = 8000000 + 1000 * i, y = 50000000;
                int index = layer.AddGeoObject(new[] { new Point(x, y), new Point(x + 500, y), new Point(x + 500, y + 500), new Point(x, y + 500), new Point(x, y) });
                layer.SetValue(index, name.Index, "Shop " + i);
                layer.SetValue(index, sales.Index, 1000.5m * (i + 1));
            }
            layer.EndSetValues();
            return layer;
        }

        [Fact]
        public void NewLayer_GetsColumnsAndObjects_AndShowsTheValuesFormatted()
        {
            Layer layer = Shops();
            Assert.Same(layer, _project.SearchLayer("Shops"));
            Assert.Equal(2, layer.ObjectCount);
            Column sales = layer.Columns.GetFirstColumnWithName("Sales");
            Assert.Equal("Shop 1", layer.GetValue(1, layer.Columns.GetFirstColumnWithName("Name").Index));
            Assert.Equal(2001m, Convert.ToDecimal(layer.GetValue(1, sales.Index)));
            Assert.Equal("2,001.00", layer.GetFormattedValue(1, sales.Index));
            Assert.Equal("Sales (1)", layer.GetUniqueColumnName("Sales"));
            Assert.Equal(1500.75, sales.GetMedian());
        }

        // J13: the table's Data > Delete removes the selected objects (-2) as one step, so one Edit > Undo brings them all back.
        [Fact]
        public void DeletingTheSelectedObjects_IsUndoneAtOnce()
        {
            Layer layer = Shops();
            layer.BeginSelection();
            layer.SelectObject(0, true);
            layer.SelectObject(1, true);
            layer.EndSelection();
            layer.DeleteObjects(-2);
            Assert.Equal(0, layer.ObjectCount);
            layer.Undo();
            Assert.Equal(2, layer.ObjectCount);
        }

        // J46: the location allocation's second owner layer is named as the first, a name over the
        // 64 characters the Backend keeps; its " (1)" must stay within them.
        [Fact]
        public void LayerGivenTheLongNameOfAnother_KeepsItsNumber()
        {
            string name = "Location Allocation Owner Name Location Allocation Location Layer Name";
            Layer first = _project.NewLayer("A", LayerType.Point, null);
            Layer second = _project.NewLayer("B", LayerType.Point, null);
            first.Name = name;
            second.Name = name + " (1)";
            Assert.Equal("Location Allocation Owner Name Location Allocation Location  (1)", second.Name);
        }

        [Fact]
        public void Layout_GetsAPageWithAMap_ThatShowsTheLayerWithAPresentation()
        {
            Layer layer = Shops();
            Layout layout = _project.NewLayout("Map", null, new Size(21000, 29700), false);
            _project.LoadResource(layout);
            Page page = layout.GetFirstPage().Section.InsertPage(1);
            Assert.Equal(2, layout.PageCount);

            layout.StartTransaction("TA_Map_AddLayer");
            Map map = page.AddMap(new RECTANGLE(500, page.Section.Height - 500, page.Section.Width - 500, 500), null);
            MapLayer mapLayer = map.ElementRoot.InsertLayer(layer, -1);
            layout.CommitTransaction();
            Assert.Same(layer, mapLayer.Layer);
            Assert.Same(map, Assert.Single(page.Maps));

            // A new map layer shows its objects one by one; the Gui's format control sets their fill.
            IndividualPresentation individual = mapLayer.Presentations.Individual;
            individual.Activate();
            Assert.Same(individual, mapLayer.Presentations.ActivePresentation);
            int key = layer.GetObjectKey(1);
            individual.SetBrush(key, new RgBrush(Color.Red));
            Assert.Equal(Color.Red.ToArgb(), individual.GetBrush(key).ForeColor.ToArgb());
            Assert.Throws<RegioApplicationException>(() => individual.SetMultiBrush(new RgBrush[0], false));
        }

        // The Api's WorkLayerIndex = -1 (and WorkLayer = null) means no work layer, so the map stops adding objects to the old one.
        [Fact]
        public void WorkLayerIndexMinusOne_ClearsTheWorkLayer()
        {
            Layer layer = Shops();
            Layout layout = _project.NewLayout("Map", null, new Size(21000, 29700), false);
            _project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            layout.StartTransaction("TA_Map_AddLayer");
            Map map = page.AddMap(new RECTANGLE(500, page.Section.Height - 500, page.Section.Width - 500, 500), null);
            MapLayer mapLayer = map.ElementRoot.InsertLayer(layer, -1);
            layout.CommitTransaction();
            map.WorkLayer = mapLayer;
            Assert.True(mapLayer.IsWorkLayer);

            map.WorkLayerIndex = -1;
            Assert.Null(map.WorkLayer);
            Assert.False(mapLayer.IsWorkLayer);
        }

        // J32: a text put on a map (the layout's text tool with the map active, a text pasted into the map)
        // keeps its font size in points, as a text on the page does (it was stored as layout units: 20 pt became 0.57 pt).
        [Fact]
        public void TextAddedToAMapsObjectLayer_KeepsItsFontSizeInPoints()
        {
            Layout layout = _project.NewLayout("Map", null, new Size(21000, 29700), false);
            _project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            Layer texts = _project.NewLayer("Texts", LayerType.Object, null);
            _project.LoadResource(texts);
            layout.StartTransaction("TA_Map_AddLayer");
            Map map = page.AddMap(new RECTANGLE(500, 29200, 20500, 500), null);
            MapLayer mapLayer = map.ElementRoot.InsertLayer(texts, -1);
            layout.CommitTransaction();

            RectF box = map.LayoutToProjected(new RECTANGLE(2000, 20000, 10000, 18000));
            TextElement text = texts.AddText(box, map.Projection, "Sales", new RgFont { Size = 20 });
            Assert.Equal(20, mapLayer.Presentations.Individual.GetFont(text.Key).Size, 2);
        }

        // A grid description set twice gives the map the same grid both times (its pen and label
        // font were converted in the caller's objects, so the second setting scaled them again).
        [Fact]
        public void MapGridSetTwice_KeepsItsPenAndLabelSize()
        {
            Layout layout = _project.NewLayout("Map", null, new Size(21000, 29700), false);
            _project.LoadResource(layout);
            layout.StartTransaction("TA_Map_AddLayer");
            Map map = layout.GetFirstPage().AddMap(new RECTANGLE(500, 29200, 20500, 500), null);
            layout.CommitTransaction();
            MapGridDescription grid = map.MapGrid;
            grid.Pen.Size = 0.5f;
            grid.LabelFont.Size = 8;
            map.MapGrid = grid;
            map.MapGrid = grid;
            Assert.Equal(0.5, map.MapGrid.Pen.Size, 3);
            Assert.Equal(8, map.MapGrid.LabelFont.Size, 2);
        }

        // Issue 186, find 76: a layout document printed a second time with all pages (as after
        // its preview) prints all its sheets again (it printed none: the sheet counter stayed past
        // the last sheet). Without a printer here the two sheets are put in as Initialize does.
        [Fact]
        public void LayoutDocumentPrintedTwice_PrintsAllSheetsBothTimes()
        {
            Layout layout = _project.NewLayout("Map", null, new Size(21000, 29700), false);
            _project.LoadResource(layout);
            Page second = layout.GetFirstPage().Section.InsertPage(1);
            LayoutPrintDocument document = layout.CreatePrintDocument(false);
            const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic;
            Func<string, object> field = name => typeof(LayoutPrintDocument).GetField(name, any).GetValue(document);
            foreach (Page page in new[] { layout.GetFirstPage(), second })
            {
                ((List<Page>)field("_Pages")).Add(page);
                ((List<RECTANGLE>)field("_SourceRects")).Add(new RECTANGLE(0, 29700, 21000, 0));
                ((List<RECTANGLE>)field("_DestinationRects")).Add(new RECTANGLE(0, 0, 210, 297));
            }
            typeof(LayoutPrintDocument).GetField("_CurrentPrintPage", any).SetValue(document, 1);
            typeof(LayoutPrintDocument).GetField("_LastPrintPage", any).SetValue(document, 2);

            // the sheets a print asks for, as PrintDocument.Print does while HasMorePages is true
            Func<int> print = () =>
            {
                Call(document, "OnBeginPrint", new PrintEventArgs());
                int sheets = 0;
                using (Bitmap bitmap = new Bitmap(210, 297))
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    PrintPageEventArgs e;
                    do
                    {
                        e = new PrintPageEventArgs(g, new Rectangle(0, 0, 210, 297), new Rectangle(0, 0, 210, 297), null);
                        Call(document, "OnPrintPage", e);
                        sheets++;
                    } while (e.HasMorePages && sheets < 5);
                }
                Call(document, "OnEndPrint", new PrintEventArgs());
                return sheets;
            };
            Assert.Equal(2, print());
            Assert.Equal(2, print());
        }

        static void Call(object o, string name, object arg)
        {
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { arg.GetType() }, null).Invoke(o, new[] { arg });
        }

        [Fact]
        public void Wrappers_RefuseBadColumnsPositionsAndUnloadedLayouts()
        {
            Layer layer = Shops();
            Layout layout = _project.NewLayout("Map", null, new Size(21000, 29700), false);
            RegioApplicationException e = Assert.Throws<RegioApplicationException>(() => layout.GetFirstPage().AddMap(new RECTANGLE(500, 20000, 20000, 500), null));
            Assert.Equal(ExceptionReason.ResourceNotLoaded, e.Reason);

            _project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            e = Assert.Throws<RegioApplicationException>(() => page.AddMap(new RECTANGLE(500, 40000, 20000, 500), null));
            Assert.Equal(ExceptionReason.InvalidLayoutObjectPosition, e.Reason);
            Assert.Throws<IndexOutOfRangeException>(() => page.Section.InsertPage(5));

            e = Assert.Throws<RegioApplicationException>(() => layer.CountObjectsWithValues("no column", new object[0], null));
            Assert.Equal(ExceptionReason.InvalidColumnKey, e.Reason);
            e = Assert.Throws<RegioApplicationException>(() => layer.SetValue(0, layer.Columns.GetFirstColumnWithName("Sales").Index, "many"));
            Assert.Equal(ExceptionReason.BackendException, e.Reason);
        }
    }
}
