using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendRender
{
    /// <summary>
    /// J19 and J31/J35: a map of a shaded layer on a page, drawn through the page's DrawManager as
    /// the Api's Page.DrawTo does for the screen and the Gui's export wizard (Page.SaveToPng).
    /// </summary>
    [Collection("Backend")]
    public class RenderTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "br016-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;
        readonly IProject _project;
        readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public RenderTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Directory.CreateDirectory(_dir);
            // As the Api's RegioApplication.LoadBackend creates it.
            _backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(_dir, "templates"), null, false);
            _project = _backend.CreateProject(Path.Combine(_dir, "p.rgx"));
        }

        public void Dispose()
        {
            try { _project.Close(); }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                _backend.Dispose();
                try { Directory.Delete(_dir, true); } catch (IOException) { }
                Thread.CurrentThread.CurrentCulture = _culture;
            }
        }

        // Two squares side by side, Sales 1000 (left) and 2500 (right), on a map of an A4 page;
        // the layer is shaded red up to 1500 and blue above (the "simple" presentation).
        IPage ShadedPage(out IMapLayer mapLayer)
        {
            ILayer layer = _project.CreateLayer("Shops", LayerType.Polygon, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            layer.OpenOnce();
            layer.StartTransaction("TA_Test");
            layer.AddColumn(layer.ColumnCount, "Sales", ColumnType.Integer, 0);
            for (int i = 0; i < 2; i++)
            {
                int x = 8000000 + 100000 * i, y = 50000000;
                Point[] ring = { new Point(x, y), new Point(x + 100000, y), new Point(x + 100000, y + 100000), new Point(x, y + 100000), new Point(x, y) };
                UnboundGeoObject square = new UnboundGeoObject(new[] { ring }, new Point(x + 50000, y + 50000));
                square.Repair(layer.Type);
                layer[layer.ColumnCount - 1, layer.InsertGeoObject(square)] = 1000 + 1500 * i;
            }
            layer.CommitTransaction();

            ILayout layout = _project.CreateLayout("Map", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            IPage page = layout.GetSections()[0].GetPages()[0];
            layout.StartTransaction("TA_Map_AddLayer");
            mapLayer = page.AddMap(new RECTANGLE(1000, 28700, 20000, 10000), new[] { layer })[0];
            // Labels are licensed too: a map layer read back under the refusing licence has none.
            mapLayer.LabelRenderer = null;
            IBackendRenderer renderer = AddRenderer(mapLayer, 3);
            CategoryRendererData data = new CategoryRendererData();
            data.ColumnID = layer.GetColumn(layer.ColumnCount - 1).ColumnID;
            data.Categories = new[] { new CategoryRange { LowerBound = 0, UpperBound = 1500 }, new CategoryRange { LowerBound = 1500, UpperBound = 3000 } };
            data.Brushes = new[] { Solid(Color.Red), Solid(Color.Blue) };
            renderer.SetParameter("DATA", data);
            mapLayer.ActivateRenderer(Array.IndexOf(mapLayer.Renderers, renderer));
            layout.CommitTransaction();
            return page;
        }

        // Every renderer type is licensed and the licence refuses here, so this begins behind
        // MapLayer.AddRenderer's check: it creates the renderer and adds it as the method does after it.
        IBackendRenderer AddRenderer(IMapLayer mapLayer, ushort type)
        {
            IBackendRenderer renderer = ((Project)_project).CreateLayerRenderer(type, mapLayer);
            ((IList)mapLayer.GetType().GetField("_renderers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mapLayer)).Add(renderer);
            renderer.InitDependencies();
            return renderer;
        }

        static BrushDescription Solid(Color color)
        {
            return new BrushDescription { Type = BrushType.Solid, Foreground = color, Background = color };
        }

        // As the Api's Page.DrawTo: the whole page into the bitmap.
        static Bitmap Draw(IPage page, Size size)
        {
            Bitmap bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                LayoutDisplayContext dc = new LayoutDisplayContext();
                RECTANGLE source = new RECTANGLE(0, page.Section.Size.Height, page.Section.Size.Width, 0);
                dc.Init(source, new RECTANGLE(0, 0, size.Width - 1, size.Height - 1), 1f);
                RECTANGLE clip = dc.ToPixel(source);
                clip.Right += 7;
                clip.Bottom += 7;
                page.Draw(g, new[] { clip }, dc, TimeSpan.FromMilliseconds(500), null, null, true, null, true);
            }
            return bitmap;
        }

        // Mean x of the pixels of a colour, or -1 when there is none.
        static int MeanX(Bitmap bitmap, Color color)
        {
            long sum = 0, count = 0;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb()) { sum += x; count++; }
            return count < 50 ? -1 : (int)(sum / count);
        }

        [Fact]
        public void ShadedLayer_DrawsEachObjectInItsRangeColour()
        {
            IMapLayer mapLayer;
            IPage page = ShadedPage(out mapLayer);
            using (Bitmap bitmap = Draw(page, new Size(210, 297)))
            {
                int red = MeanX(bitmap, Color.Red), blue = MeanX(bitmap, Color.Blue);
                Assert.True(red > 0 && blue > red, "red at " + red + ", blue at " + blue);
            }
        }

        [Fact]
        public void Legend_ListsTheRanges()
        {
            IMapLayer mapLayer;
            IPage page = ShadedPage(out mapLayer);
            IMapLegendElement legend = page.AddLegend(new RECTANGLE(1000, 9000, 10000, 1000), mapLayer.Map);
            legend.SetMapItemShown(mapLayer, true, false);
            // The Gui's "separate legend" turns the drawn blocks into plain layout elements.
            IGroupElement group = legend.ConvertToGroup();
            string[] texts = Flatten(group).OfType<ITextElement>().Select(t => t.Text).ToArray();
            // Column as title, layer as subtitle, then the ranges' automatic captions.
            Assert.Equal(new[] { "Sales", "Shops", "\u2264 1,500", "\u2264 3,000" }, texts);
        }

        // Undo of a legend's text alignment puts the alignment it had back.
        [Fact]
        public void Legend_UndoOfAHeadingAlignmentRestoresIt()
        {
            IMapLayer mapLayer;
            IPage page = ShadedPage(out mapLayer);
            IMapLegendElement legend = page.AddLegend(new RECTANGLE(1000, 9000, 10000, 1000), mapLayer.Map);
            ILayout layout = (ILayout)((ILayoutElement)mapLayer.Map).Owner;
            Assert.Equal(StringAlignment.Near, legend.Heading1Alignment);

            legend.Heading1Alignment = StringAlignment.Center;
            layout.Undo();

            Assert.Equal(StringAlignment.Near, legend.Heading1Alignment);
        }

        // A skin is read under a UI culture whose name is empty (the invariant one) as under any
        // other; its id is listed.
        [Fact]
        public void Skin_IsReadUnderTheInvariantUiCulture()
        {
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<rgskin id=\"Plain\" name_en=\"Plain\"><layer key=\"x\"/></rgskin>");
                _backend.AddSkin(doc);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = ui;
            }
            Assert.Contains(_backend.AvailableSkins, d => d.ID == "Plain");
        }

        static ILayoutElement[] Flatten(IGroupElement group)
        {
            return group.Elements.Cast<ILayoutElement>().SelectMany(e => e is IGroupElement ? Flatten((IGroupElement)e) : new[] { e }).ToArray();
        }

        [Fact]
        public void PageWithLegendScaleAndNorthArrow_ExportsToPngOfThePageSizeAndToAnHtmlImageMap()
        {
            IMapLayer mapLayer;
            IPage page = ShadedPage(out mapLayer);
            IMap map = mapLayer.Map;
            page.AddLegend(new RECTANGLE(1000, 9000, 10000, 1000), map).SetMapItemShown(mapLayer, true, false);
            FontDescription font = FontDescription.CreateDefault();
            page.AddMapScale(new RECTANGLE(11000, 9000, 16000, 7000), map, new MapScaleDescription(MapScaleType.DistanceBlackWhite, new RectF(0, 0, 0, 0), true) { Color = Color.Black, SecondColor = Color.White, Font = font });
            page.AddNorthArrow(new RECTANGLE(17000, 9000, 20000, 6000), map, new NorthArrowDescription(NorthArrowType.Triangle, new RectF(0, 0, 0, 0), true) { Color = Color.Black, SecondColor = Color.White });

            // As ExportLayoutAsGraphic: the page size (1/100 mm) at 72 dpi, written as PNG.
            Size size = new Size((int)Math.Round(21000 / 2540.0 * 72), (int)Math.Round(29700 / 2540.0 * 72));
            string file = Path.Combine(_dir, "page.png");
            using (Bitmap bitmap = Draw(page, size))
                bitmap.Save(file, ImageFormat.Png);
            using (Bitmap png = new Bitmap(file))
            {
                Assert.Equal(size, png.Size);
                Assert.True(MeanX(png, Color.Red) > 0);
                // Below the map, the legend shows the first range's colour beside its caption.
                Assert.Contains(Enumerable.Range(size.Height * 7 / 10, size.Height / 10).SelectMany(y => Enumerable.Range(0, size.Width / 2).Select(x => png.GetPixel(x, y).ToArgb())), c => c == Color.Red.ToArgb());
            }

            // As the Api's HtmlExportManager: the clickable areas of the layer's objects.
            LayoutDisplayContext dc = new LayoutDisplayContext();
            dc.Init(new RECTANGLE(0, 29700, 21000, 0), new RECTANGLE(0, 0, size.Width - 1, size.Height - 1), 1f);
            StringWriter html = new StringWriter();
            mapLayer.CreateHTMLImageMap(html, "imgMap", dc, new QuickinfoLine[0], false, -1, null, false, "_self", null);
            // One polygon area per square, in page pixels: the left one ends where the right one begins.
            string[] coords = html.ToString().Split('"').Where(c => c.Count(ch => ch == ',') == 7).ToArray();
            Assert.Equal(2, coords.Length);
            int[] right = coords.Select(c => c.Split(',').Where((v, i) => i % 2 == 0).Max(int.Parse)).OrderBy(x => x).ToArray();
            int[] left = coords.Select(c => c.Split(',').Where((v, i) => i % 2 == 0).Min(int.Parse)).OrderBy(x => x).ToArray();
            Assert.Equal(right[0], left[1]);
            Assert.InRange(right[1], size.Width / 2, size.Width);
        }

        // J31: a text element's text stands inside its box, from the corner its alignment names.
        [Fact]
        public void TextElement_DrawsItsTextInsideItsBox()
        {
            IMapLayer mapLayer;
            IPage page = ShadedPage(out mapLayer);
            FontDescription font = FontDescription.CreateDefault();
            font.Size = 600;
            font.Fixation = SizeFixationType.Layout;
            page.AddText(new RECTANGLE(1000, 9000, 20000, 6000), "Sales by shop", font);
            using (Bitmap bitmap = Draw(page, new Size(210, 297)))
            {
                // Inside the frame (x 10..200, y 207..237 in pixels), left of its middle.
                int dark = Enumerable.Range(209, 27).Sum(y => Enumerable.Range(12, 90).Count(x => bitmap.GetPixel(x, y).GetBrightness() < 0.5f));
                Assert.True(dark > 20, dark + " dark pixels");
            }
        }

        // A layout whose name holds its own placeholder (in lower case, as the lowered copy is
        // searched): the text "[LayoutName]" is measured (as LayoutReport does) with the name put
        // in once, instead of hanging.
        [Fact]
        public void LayoutNamePlaceholder_IsReplacedOnce_WhenTheNameHoldsIt()
        {
            ILayout layout = _project.CreateLayout("Plan [layoutname]", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            IPage page = layout.GetSections()[0].GetPages()[0];
            FontDescription font = FontDescription.CreateDefault();
            Size size = Size.Empty;
            Thread measure = new Thread(() => size = page.GetLayoutTextSize("[LayoutName]", font, 20000, page)) { IsBackground = true };
            measure.Start();
            Assert.True(measure.Join(TimeSpan.FromSeconds(20)), "GetLayoutTextSize did not return");
            Assert.True(size.Width > 0);
        }

        // J24: the map grid with "Show labels" writes each line's degree beside it at the map's
        // bottom and left edges (dark text in the strips along them); without it, only the lines.
        [Fact]
        public void MapGridWithLabels_WritesTheDegreesAtTheMapsEdges()
        {
            IMapLayer mapLayer;
            IPage page = ShadedPage(out mapLayer);
            IMap map = mapLayer.Map;
            Func<bool, int> darkAtTheEdges = labels =>
            {
                MapGridDescription grid = map.Grid;
                grid.Active = true;
                grid.ApproximateSpacing = 3000;
                grid.LabelActive = labels;
                map.Grid = grid;
                // The map spans x 20..400 and y 20..394 in pixels: its bottom and left strips of 20 pixels.
                using (Bitmap bitmap = Draw(page, new Size(420, 594)))
                    return Enumerable.Range(22, 370).Sum(y => Enumerable.Range(22, 376).Count(x => (y > 372 || x < 42) && bitmap.GetPixel(x, y).GetBrightness() < 0.4f));
            };
            int lines = darkAtTheEdges(false), labelled = darkAtTheEdges(true);
            Assert.True(labelled > lines + 100, lines + " dark pixels with the lines, " + labelled + " with their labels");
        }

        // J20: a label of a text column shows the column's text.
        [Fact]
        public void LabelOfATextColumn_ReadsItsText()
        {
            IMapLayer mapLayer;
            ShadedPage(out mapLayer);
            ILayer layer = mapLayer.Layer;
            layer.StartTransaction("TA_Test");
            layer.AddColumn(layer.ColumnCount, "Name", ColumnType.String, 20);
            layer[layer.ColumnCount - 1, 0] = "North shop";
            layer.CommitTransaction();
            MethodInfo getLabelText = typeof(SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer).GetMethod("GetLabelText", BindingFlags.Static | BindingFlags.NonPublic, null,
                new[] { typeof(System.Collections.Generic.List<Column>), typeof(int), typeof(int).MakeByRefType(), typeof(int).MakeByRefType(), typeof(bool).MakeByRefType() }, null);
            object[] args = { new System.Collections.Generic.List<Column> { (Column)layer.GetColumn(layer.ColumnCount - 1) }, 0, 0, 0, false };
            Assert.Equal(new[] { "North shop" }, (string[])getLabelText.Invoke(null, args));
        }

        // J32: a map's own changes and those of its layers reach their handlers when the layout's
        // transaction ends (the Api redraws the map and its presentations from them).
        [Fact]
        public void MapAndMapLayerChangesReachTheirHandlers()
        {
            IMapLayer mapLayer;
            IPage page = ShadedPage(out mapLayer);
            int mapChanges = 0, layerChanges = 0;
            mapLayer.Map.Changed += (sender, changes, you, data) => mapChanges |= changes;
            mapLayer.Changed += (sender, changes, you, data) => layerChanges |= changes;
            mapLayer.Map.Layout.StartTransaction("TA_Test");
            ((IFilledLayoutElement)mapLayer.Map).Brush = Solid(Color.Green);
            mapLayer.Visible = false;
            mapLayer.Map.Layout.CommitTransaction();
            Assert.NotEqual(0, mapChanges & (int)LayoutElementChangeTypes.BrushChanged);
            Assert.NotEqual(0, layerChanges & (int)MapLayerChangeTypes.VisibilityChanged);
        }

        // J30: a report section whose master page carries a logo is split into two sections;
        // the new section gets its own copy of the logo on its master page.
        [Fact]
        public void SectionWithAnImageOnItsMasterPageSplits()
        {
            ILayout layout = _project.CreateLayout("Report", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            ISection section = layout.GetSections()[0];
            section.InsertPage(1);
            section.MasterPage.AddImage(new RECTANGLE(1000, 28700, 5000, 26700), Logo());
            ISection second = section.Split(1);
            Assert.Equal(2, layout.GetSections().Count);
            Assert.Single(second.GetPages());
            Assert.IsAssignableFrom<IImageElement>(Assert.Single(second.MasterPage.Elements));
        }

        static byte[] Logo()
        {
            using (Bitmap bitmap = new Bitmap(4, 4))
            using (MemoryStream png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        // J29: a layout with a logo exported to a file and imported into another project brings
        // its picture along.
        [Fact]
        public void LayoutWithAnImageExportsIntoAnotherProject()
        {
            ILayout layout = _project.CreateLayout("Report", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            layout.GetSections()[0].GetPages()[0].AddImage(new RECTANGLE(1000, 28700, 5000, 26700), Logo());
            MemoryStream file = new MemoryStream();
            layout.SaveToStream(file, false, true, "Report");
            file.Position = 0;
            IProject other = _backend.CreateProject(Path.Combine(_dir, "q.rgx"));
            try
            {
                ILayer[] layers;
                ILayout imported = other.ImportLayout(file, null, other.GetProjectFolderTree(ProjectResourceType.Layout).Folder, out layers);
                imported.OpenOnce();
                IPage page = imported.GetSections()[0].GetPages()[0];
                IImageElement image = Assert.IsAssignableFrom<IImageElement>(Assert.Single(page.Elements));
                Assert.Equal(new Size(4, 4), image.Image.Size);
            }
            finally
            {
                other.Close();
            }
        }

        // J19: the Delaunay presentation (type 19) keeps its "show the layer's objects" choice
        // (its toolbar's, the shading wizard's) through the project file: the renderer written to
        // the file and read back from it still draws the objects.
        [Fact]
        public void DelaunayDrawObjects_SurvivesTheProjectFile()
        {
            IMapLayer mapLayer;
            ShadedPage(out mapLayer);
            mapLayer.Map.Layout.StartTransaction("TA_Test");
            IBackendRenderer renderer = AddRenderer(mapLayer, 19);
            DelaunayRendererData data = (DelaunayRendererData)((ILayerRenderer)renderer).GetParameter("DATA");
            data.DrawObjects = true;
            ((ILayerRenderer)renderer).SetParameter("DATA", data);
            mapLayer.Map.Layout.CommitTransaction();
            System.Xml.XmlElement written = renderer.CreateXml(new System.Xml.XmlDocument(), false, null);
            ILayerRenderer read = new SymeLor.GeoMarketing.Backend.Renderers.DelaunayRenderer((SymeLor.GeoMarketing.Backend.MapLayer)mapLayer, written);
            Assert.True(((DelaunayRendererData)read.GetParameter("DATA")).DrawObjects);
        }

        // J19: a Delaunay presentation that shows the layer's objects draws them on its map read
        // back from the project file, where the objects' symbol comes bound to the project's
        // resource without its image (so draws none unless the draw manager loads it).
        [Fact]
        public void DelaunayWithObjects_DrawsThemAfterTheLayoutIsSavedAndOpened()
        {
            ILayer stores = _project.CreateLayer("Stores", LayerType.Point, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            stores.OpenOnce();
            stores.StartTransaction("TA_Test");
            stores.AddColumn(stores.ColumnCount, "Sales", ColumnType.Integer, 0);
            for (int i = 0; i < 6; i++)
            {
                Point p = new Point(8000000 + 40000 * i, 50000000 + 30000 * (i % 3));
                UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { p } }, p);
                point.Repair(stores.Type);
                stores[stores.ColumnCount - 1, stores.InsertGeoObject(point)] = 100 + 60 * i;
            }
            stores.CommitTransaction();
            ILayout layout = _project.CreateLayout("Map", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            layout.GetFirstPage().AddMap(new RECTANGLE(1000, 28700, 20000, 10000), new[] { stores });
            layout.Save();
            layout.CloseOnce();

            layout.OpenOnce();
            IPage page = layout.GetFirstPage();
            IMapLayer mapLayer = page.Elements.OfType<IMap>().Single().MapLayers.Cast<IMapLayer>().Single();
            layout.StartTransaction("TA_Test");
            ILayerRenderer delaunay = (ILayerRenderer)AddRenderer(mapLayer, 19);
            DelaunayRendererData data = (DelaunayRendererData)delaunay.GetParameter("DATA");
            data.ColumnID = stores.GetColumn(stores.ColumnCount - 1).ColumnID;
            data.DrawObjects = true;
            delaunay.SetParameter("DATA", data);
            mapLayer.ActivateRenderer(Array.IndexOf(mapLayer.Renderers, delaunay));
            layout.CommitTransaction();
            using (Bitmap bitmap = Draw(page, new Size(420, 594)))
            {
                int blue = Enumerable.Range(0, bitmap.Height).Sum(y => Enumerable.Range(0, bitmap.Width).Count(x => { Color c = bitmap.GetPixel(x, y); return c.B > 150 && c.R < 80 && c.G < 80; }));
                Assert.True(blue > 10, blue + " blue pixels");
            }
        }

        // J19: a Bar Symbol chart (renderer 11) fills its bars with its symbol also when the symbol
        // is bound to the project's stored image and not loaded, as the project file reads it back
        // (charts are licensed, so a layout opened here has none: the symbol is bound by hand).
        [Fact]
        public void BarSymbolChart_FillsItsBarsWithASymbolReadBackFromTheProject()
        {
            ILayer stores = _project.CreateLayer("Stores", LayerType.Point, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            stores.OpenOnce();
            stores.StartTransaction("TA_Test");
            stores.AddColumn(stores.ColumnCount, "Sales", ColumnType.Integer, 0);
            for (int i = 0; i < 3; i++)
            {
                UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { new Point(8000000 + 80000 * i, 50000000) } }, new Point(8000000 + 80000 * i, 50000000));
                point.Repair(stores.Type);
                stores[stores.ColumnCount - 1, stores.InsertGeoObject(point)] = 100 + 60 * i;
            }
            stores.CommitTransaction();
            ILayout layout = _project.CreateLayout("Map", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            layout.StartTransaction("TA_Test");
            IMapLayer mapLayer = layout.GetFirstPage().AddMap(new RECTANGLE(1000, 28700, 20000, 10000), new[] { stores })[0];
            mapLayer.LabelRenderer = null;
            ILayerRenderer chart = (ILayerRenderer)AddRenderer(mapLayer, 11);
            mapLayer.ActivateRenderer(Array.IndexOf(mapLayer.Renderers, chart));
            layout.CommitTransaction();
            Func<SymbolDescription, int> bars = symbol =>
            {
                ChartRendererData data = (ChartRendererData)chart.GetParameter("DATA");
                data.PartialCharts[0].Type = ChartType.SymbolLineChart;
                data.PartialCharts[0].ColumnIDs = new[] { stores.GetColumn(stores.ColumnCount - 1).ColumnID };
                data.PartialCharts[0].Symbols = new[] { symbol };
                chart.SetParameter("DATA", data);
                using (Bitmap bitmap = Draw(layout.GetFirstPage(), new Size(420, 594)))
                    return Enumerable.Range(0, bitmap.Height).Sum(y => Enumerable.Range(0, bitmap.Width).Count(x => { Color c = bitmap.GetPixel(x, y); return c.B > 150 && c.R < 80 && c.G < 80; }));
            };
            int loaded = bars(SymbolDescription.CreateDefault());
            SymbolDescription bound = SymbolDescription.CreateDefault();
            _project.BindSymbol(ref bound);
            bound.RawImage = null;
            Assert.True(loaded > 10, loaded + " blue pixels");
            Assert.InRange(bars(bound), loaded * 9 / 10, loaded * 11 / 10);
        }

        // J19: the flow presentation (type 20) draws the stream from a location to an object of its
        // group that lies straight beside it (same y): both squares belong to location "A", the left
        // one; the stream to the right one was in none of the octants and was never drawn.
        [Fact]
        public void Flow_DrawsTheStreamToAnObjectStraightBesideItsLocation()
        {
            IMapLayer mapLayer;
            IPage page = ShadedPage(out mapLayer);
            ILayer layer = mapLayer.Layer;
            int sales = layer.GetColumn(layer.ColumnCount - 1).ColumnID;
            layer.StartTransaction("TA_Test");
            int name = layer.AddColumn(layer.ColumnCount, "Location", ColumnType.String, 5).ColumnID;
            layer[layer.ColumnCount - 1, 0] = "A";
            layer[layer.ColumnCount - 1, 1] = "A";
            layer.CommitTransaction();
            mapLayer.Map.Layout.StartTransaction("TA_Test");
            IBackendRenderer flow = AddRenderer(mapLayer, 20);
            FlowRendererData data = (FlowRendererData)flow.GetParameter("DATA");
            data.SourceLayerKey = layer.Key;
            data.SourceColumnID = data.LocationColumnID = name;
            data.StreamColumnID = sales;
            data.Values = new object[] { "A" };
            data.Brushes = new[] { Solid(Color.Lime) };
            flow.SetParameter("DATA", data);
            mapLayer.ActivateRenderer(Array.IndexOf(mapLayer.Renderers, flow));
            mapLayer.Map.Layout.CommitTransaction();
            using (Bitmap bitmap = Draw(page, new Size(210, 297)))
                Assert.NotEqual(-1, MeanX(bitmap, Color.Lime));
        }

        // J19: the radial presentation (type 14) with the dialog's default classes [0, 20) ...
        // [80, 100) holds every square with a location and a value: the nearest gets 0, the
        // farthest less than 100 (it was given 100, in no class, and stayed unshaded).
        [Fact]
        public void Radial_DefaultClassesHoldEveryObject()
        {
            IMapLayer mapLayer;
            ShadedPage(out mapLayer);
            ILayer shops = _project.CreateLayer("Locations", LayerType.Point, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            shops.OpenOnce();
            shops.StartTransaction("TA_Test");
            UnboundGeoObject shop = new UnboundGeoObject(new[] { new[] { new Point(8050000, 50050000) } }, new Point(8050000, 50050000));
            shop.Repair(shops.Type);
            shops.InsertGeoObject(shop);
            shops.CommitTransaction();
            mapLayer.Map.Layout.StartTransaction("TA_Test");
            ILayerRenderer radial = (ILayerRenderer)AddRenderer(mapLayer, 14);
            mapLayer.Map.Layout.CommitTransaction();
            CategoryRange[] classes = Enumerable.Range(0, 5).Select(i => new CategoryRange { LowerBound = 20 * i, UpperBound = 20 * i + 20, InclusionMode = BoundInclusionMode.GreaterEqAndLessThan }).ToArray();
            int sales = mapLayer.Layer.GetColumn(mapLayer.Layer.ColumnCount - 1).ColumnID;
            // as the dialog counts the objects of its classes
            Assert.Equal(new[] { 1, 1, 0, 0, 0 }, (int[])radial.GetParameter("PARTITION_COUNT", shops.Key, -1, -1, sales, classes, false));
        }

        // Issue 127/3: a map over a background project whose layer "Detail" is shown only below
        // 1:300,000; at 1:556,554 the background scale factor 3 (the slider at More) shows it,
        // in the page drawn as the layout control draws it, through the draw cache's tiles.
        // Issue 130/2: Undo of the factor redraws the map without Detail (it asked for no redraw,
        // and the tiles drawn at factor 3 stayed).
        [Fact]
        public void BackgroundScaleFactor_ShowsTheBackgroundsDetailOfTheDividedScale()
        {
            string file = Path.Combine(_dir, "town.rgx");
            IProject town = _backend.CreateProject(file);
            ILayer road = town.CreateLayer("Road", LayerType.Line, town.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            road.InsertGeoObject(new UnboundGeoObject(new[] { new[] { new Point(8000000, 49000000), new Point(8000000, 51000000) } }, new Point(8000000, 50000000)));
            ILayer detail = town.CreateLayer("Detail", LayerType.Polygon, town.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            Point[] ring = { new Point(7860000, 49910000), new Point(8140000, 49910000), new Point(8140000, 50090000), new Point(7860000, 50090000), new Point(7860000, 49910000) };
            UnboundGeoObject square = new UnboundGeoObject(new[] { ring }, new Point(8000000, 50000000));
            square.Repair(LayerType.Polygon);
            detail.InsertGeoObject(square);
            ILayout townLayout = town.CreateLayout("Town", new Size(1000, 1000), town.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            townLayout.Metadata["LayoutKey"] = "Town";
            IMap townMap = townLayout.AddMap(new RECTANGLE(0, 1000, 1000, 0), new[] { road, detail });
            ((IMapLayer)townMap.MapLayers[1]).VisibilityScaleBounds = new VisibilityScaleBounds { MaximumObjectScale = 300000f };
            town.Save();
            town.Close();
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            _backend.AddReferenceProject(file);
            Thread.CurrentThread.CurrentUICulture = ui;

            ILayout layout = _project.CreateLayout("Map", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            IPage page = layout.GetSections()[0].GetPages()[0];
            IMap map = page.AddMap(new RECTANGLE(1000, 28700, 20000, 10000));
            map.RootGroup.AddMixin("Town", 0);
            map.CentralPoint = new Point(8000000, 50000000);
            map.Scale = 556554f;
            LayoutDisplayContext dc = new LayoutDisplayContext();
            dc.Init(new RECTANGLE(0, 29700, 21000, 0), new RECTANGLE(0, 0, 419, 593), 1f);
            using (Bitmap image = new Bitmap(420, 594))
            {
                // the map's inked pixels: on the road's column (x 209..211) and beside it
                Func<bool, int> inked = road => Enumerable.Range(60, 330).Sum(y => Enumerable.Range(30, 360).Count(x => (x >= 209 && x <= 211) == road && image.GetPixel(x, y).GetBrightness() < 0.9f));
                Action draw = () =>
                {
                    using (Graphics g = Graphics.FromImage(image))
                    {
                        g.Clear(Color.White);
                        page.Draw(g, new[] { dc.PixelRectangle }, dc, TimeSpan.Zero, null, new IMapLayer[0], false, image, false);
                    }
                };
                // the tiles are drawn in the background: the page is drawn again till the road is in
                for (int i = 0; i < 50 && inked(true) < 330; i++, Thread.Sleep(200))
                    draw();
                Thread.Sleep(500);
                draw();
                Assert.Equal(0, inked(false));

                map.BackgroundScaleFactor = 3f;
                for (int i = 0; i < 50 && inked(false) < 100; i++, Thread.Sleep(200))
                    draw();
                Assert.True(inked(false) >= 100, inked(false) + " pixels of Detail");

                int redraws = 0;
                page.RedrawNeeded += rects => redraws++;
                layout.Undo();
                Assert.True(redraws > 0, "no redraw after Undo");
                for (int i = 0; i < 50 && inked(false) > 0; i++, Thread.Sleep(200))
                    draw();
                Assert.Equal(0, inked(false));
            }
        }

        // Issue 130/1 (J18, J64): a tile drawn while the layout's transaction holds its write lock
        // longer than the lock timeout (as the shading wizard's preview does) fails in the
        // background; once the lock is free, the map is drawn again (the tile stayed "being drawn").
        [Fact]
        public void TileThatTimedOutOnTheLayoutsLock_IsDrawnOnceTheLockIsFree()
        {
            // the option "always use the cache": the layer is drawn in tiles, as a background map's layers are
            _backend.DrawCacheStrategy = DrawCacheStrategy.NeverDraw;
            IMapLayer mapLayer;
            IPage page = ShadedPage(out mapLayer);
            ILayout layout = mapLayer.Map.Layout;
            LayoutDisplayContext dc = new LayoutDisplayContext();
            dc.Init(new RECTANGLE(0, 29700, 21000, 0), new RECTANGLE(0, 0, 209, 296), 1f);
            using (Bitmap image = new Bitmap(210, 297))
            {
                Action draw = () =>
                {
                    using (Graphics g = Graphics.FromImage(image))
                    {
                        g.Clear(Color.White);
                        page.Draw(g, new[] { dc.PixelRectangle }, dc, TimeSpan.Zero, null, new IMapLayer[0], false, image, false);
                    }
                };
                layout.StartTransaction("TA_Test");
                ((ProjectMember)layout).WriteLock();
                draw();
                Thread.Sleep(12000); // the tile's wait for the layout's read lock times out after 10 s
                layout.RollbackTransaction();
                for (int i = 0; i < 50 && MeanX(image, Color.Red) < 0; i++, Thread.Sleep(200))
                    draw();
                Assert.True(MeanX(image, Color.Red) > 0, "map not drawn");
            }
        }

        // J18/J19: a point layer labelled by its ID keeps its labels beside the symbols of a
        // simple (type 3), ABC (12), location distance (13) or radial (14) shading: the label
        // pass, which runs on its own threads while the page draws, places each label at its
        // symbol also before the shading has drawn (it was put at the symbol's unprojected
        // position, off the map, and so not drawn).
        [Theory]
        [InlineData((ushort)3)]
        [InlineData((ushort)12)]
        [InlineData((ushort)13)]
        [InlineData((ushort)14)]
        public void PointShading_PlacesTheLabelsAtTheirSymbolsBeforeItDraws(ushort type)
        {
            ILayer stores = _project.CreateLayer("Stores", LayerType.Point, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            stores.OpenOnce();
            stores.StartTransaction("TA_Test");
            IColumn id = stores.AddColumn(stores.ColumnCount, "ID", ColumnType.Integer, 0);
            IColumn turnover = stores.AddColumn(stores.ColumnCount, "Turnover", ColumnType.Integer, 0);
            for (int i = 0; i < 3; i++)
            {
                Point p = new Point(8000000 + 80000 * i, 50000000);
                UnboundGeoObject point = new UnboundGeoObject(new[] { new[] { p } }, p);
                point.Repair(stores.Type);
                int row = stores.InsertGeoObject(point);
                id[row] = i + 1;
                turnover[row] = 100 * (i + 1);
            }
            stores.CommitTransaction();
            ILayout layout = _project.CreateLayout("Map", new Size(21000, 29700), _project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0);
            layout.OpenOnce();
            layout.StartTransaction("TA_Test");
            IMapLayer mapLayer = layout.GetFirstPage().AddMap(new RECTANGLE(1000, 28700, 20000, 10000), new[] { stores })[0];
            mapLayer.LabelRenderer.SetParameter("COLUMNS", new[] { id.ColumnID });
            IBackendRenderer renderer = AddRenderer(mapLayer, type);
            // ranges of the turnover (simple), of its cumulative share in percent (ABC),
            // of the distance to the next store or of the radial sum (the stores are their own locations)
            CategoryRange[] ranges = { new CategoryRange { LowerBound = 0, UpperBound = 150 }, new CategoryRange { LowerBound = 150, UpperBound = 1000 } };
            if (type == 3)
                renderer.SetParameter("DATA", new CategoryRendererData { ColumnID = turnover.ColumnID, Categories = ranges });
            else if (type == 12)
                renderer.SetParameter("DATA", new AbcRendererData { ColumnID = turnover.ColumnID, Categories = ranges });
            else if (type == 13)
                renderer.SetParameter("DATA", new LocationDistanceRendererData { LocationLayerKey = stores.Key, Categories = ranges });
            else
                renderer.SetParameter("DATA", new RadialRendererData { LocationLayerKey = stores.Key, DataColumnID = turnover.ColumnID, Categories = ranges });
            mapLayer.ActivateRenderer(Array.IndexOf(mapLayer.Renderers, renderer));
            layout.CommitTransaction();

            // the label boxes as the label pass measures them, on the page
            for (int i = 0; i < 3; i++)
            {
                RectF box = (RectF)mapLayer.LabelRenderer.GetParameter("LAYOUT_RECT_I", i, null);
                Assert.True(box.Left > 0 && box.Right < 21000 && box.Bottom > 0 && box.Top < 29700, "label " + (i + 1) + " at " + box.Left + ", " + box.Top);
            }
        }

        // J19: the symbol portfolio presentation (type 7) chosen before any ranges are set draws
        // the map without symbols instead of failing.
        [Fact]
        public void SymbolPortfolioWithoutRangesDrawsNoSymbols()
        {
            IMapLayer mapLayer;
            IPage page = ShadedPage(out mapLayer);
            mapLayer.Map.Layout.StartTransaction("TA_Test");
            IBackendRenderer renderer = AddRenderer(mapLayer, 7);
            mapLayer.ActivateRenderer(Array.IndexOf(mapLayer.Renderers, renderer));
            mapLayer.Map.Layout.CommitTransaction();
            using (Bitmap bitmap = Draw(page, new Size(210, 297)))
                Assert.Equal(-1, MeanX(bitmap, Color.Black));
        }

        // J19: the prism presentation (type 10) chosen before it has categories takes the choice
        // of its column, which redraws the whole layer (it failed on the missing highest lift).
        [Fact]
        public void PrismWithoutCategories_TakesItsColumn()
        {
            IMapLayer mapLayer;
            ShadedPage(out mapLayer);
            ILayout layout = mapLayer.Map.Layout;
            layout.StartTransaction("TA_Test");
            IBackendRenderer renderer = AddRenderer(mapLayer, 10);
            mapLayer.ActivateRenderer(Array.IndexOf(mapLayer.Renderers, renderer));
            layout.CommitTransaction();

            layout.StartTransaction("TA_Test");
            renderer.SetParameter("DATA", new PrismRendererData { ColumnID = mapLayer.Layer.GetColumn(mapLayer.Layer.ColumnCount - 1).ColumnID });
            layout.CommitTransaction();
            Assert.Empty(((PrismRendererData)renderer.GetParameter("DATA")).Categories);
        }
    }
}
