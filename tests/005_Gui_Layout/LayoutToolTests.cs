using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J29 new and imported layouts, J31 inserting an element by a drag and J32 fast formatting, through the ribbon's tool
    /// dispatch and the active layout window as the started program shows them.
    /// </summary>
    [Collection("Started program")]
    public class LayoutToolTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly StartedProgram _started;

        public LayoutToolTests(StartedProgram started)
        {
            _started = started;
        }

        private static void Tool(string key)
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { key, new object[0] });
        }

        private static Section ActiveSection()
        {
            return GuiComponentAccessor.Instance.ActivatedLayoutControl.ActivePage.Section;
        }

        [Fact]
        public void FileNewLayoutLandscapeAndPortrait_MakeLayoutsOfThatOrientation()
        {
            _started.NewProject();
            int layouts = _started.App.Project.Layouts.Count;
            Tool("FileNewLayoutLandscape");
            Assert.True(ActiveSection().Width > ActiveSection().Height);
            Tool("FileNewLayoutPortrait");
            Assert.True(ActiveSection().Height > ActiveSection().Width);
            Assert.Equal(layouts + 2, _started.App.Project.Layouts.Count);
        }

        // J29: the duplicate of a layout is named apart from it, in the project explorer too (its node kept the
        // original's name: the rename of the layout, not yet open, was not passed on)
        [Fact]
        public void FileDuplicateLayout_ShowsTheCopysOwnNameInTheProjectExplorer()
        {
            _started.NewProject();
            Tool("FileNewLayout");
            Tool("FileDuplicateLayout");
            Layout copy = GuiComponentAccessor.Instance.ActivatedLayoutControl.ApiLayout;
            Infragistics.Win.UltraWinTree.UltraTree tree = (Infragistics.Win.UltraWinTree.UltraTree)GuiComponentAccessor.Instance.MdiParent.Controls.Find("tvResources", true)[0];
            Assert.EndsWith("(1)", copy.Name);
            Assert.Equal(copy.Name, tree.GetNodeByKey(copy.Key).Text);
        }

        // J30: the second section duplicated puts the copy of its text in the new section, not on
        // the layout's first page.
        [Fact]
        public void LayoutNavigationDuplicateSection_OfTheSecondSection_PutsTheCopyInTheNewSection()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Tool("LayoutNavigationInsertPage");
            Tool("LayoutNavigationNewSection");
            lc.ActivePage.AddText(new RECTANGLE(1000, 10000, 10000, 8000), "Second", new RgFont());
            Tool("LayoutNavigationDuplicateSection");
            Layout layout = lc.ApiLayout;
            Assert.Equal(new[] { 1, 1, 1 }, Enumerable.Range(0, layout.PageCount).Select(i => layout.GetPage(i).ElementCount));
        }

        // J30: a section of two pages and a master-page text duplicated: the copy has both pages, each with its own
        // element, and the text on its master page (not all on its first page).
        [Fact]
        public void LayoutNavigationDuplicateSection_OfTwoPagesAndAMasterText_CopiesEachPageAndTheMasterPage()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Tool("LayoutNavigationInsertPage");
            lc.ActivePage.AddText(new RECTANGLE(1000, 10000, 10000, 8000), "Second", new RgFont());
            lc.ActivePage.Section.MasterPage.AddText(new RECTANGLE(1000, 4000, 10000, 2000), "FOOTER", new RgFont());
            Tool("LayoutNavigationDuplicateSection");
            Layout layout = lc.ApiLayout;
            Assert.Equal(new[] { 2, 2 }, layout.GetSections().Select(s => s.PageCount));
            Assert.Equal(new[] { 1, 1, 1, 1 }, Enumerable.Range(0, layout.PageCount).Select(i => layout.GetPage(i).ElementCount));
            Assert.Equal(new[] { 1, 1 }, layout.GetSections().Select(s => s.MasterPage.ElementCount));
        }

        // J30: an Undo that drops the shown page (an inserted page, a duplicated section) shows a page that exists, and
        // Duplicate Page copies it (the window stayed on the dropped page, and the page tools threw on it).
        [Theory]
        [InlineData("LayoutNavigationInsertPage")]
        [InlineData("LayoutNavigationDuplicateSection")]
        public void EditUndo_OfAToolThatShowedItsNewPage_ShowsAPageThatExists(string tool)
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Tool(tool);
            Tool("EditUndo");
            Assert.Equal(0, lc.ActivePageIndex);
            Tool("LayoutNavigationDuplicatePage");
            Assert.Equal(2, lc.ApiLayout.PageCount);
        }

        // J30: an Undo that drops a page other than the shown one leaves the ribbon's page list with the pages
        // left (it kept offering the dropped page).
        [Fact]
        public void EditUndo_OfAnInsertedPageNotShown_TakesItOffTheRibbonsPageList()
        {
            _started.NewProject();
            Tool("ViewLayout");
            Tool("LayoutNavigationInsertPage");
            Tool("LayoutNavigationInsertPage");
            Tool("LayoutNavigationFirst");
            Tool("EditUndo");
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            object toolbar = gm.GetType().GetProperty("Toolbar", Any).GetValue(gm);
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            Assert.Equal(2, ((ComboBoxTool)manager.Tools["LayoutNavigationPage"]).ValueList.ValueListItems.Count);
        }

        // J30: a click on the first page's picture in the overview pane shows that page (the page pictures' click
        // and context menu were hooked nowhere: the second page stayed).
        [Fact]
        public void PagePreview_ClickOnTheFirstPagesPicture_ShowsThatPage()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Tool("LayoutNavigationInsertPage");
            Assert.Equal(1, lc.ActivePageIndex);
            Form main = GuiComponentAccessor.Instance.MdiParent;
            PagePreview preview = (PagePreview)main.GetType().GetProperty("PagePreview", Any).GetValue(main);
            Control panel = (Control)typeof(PagePreview).GetField("doubleBufferedPanel1", Any).GetValue(preview);
            typeof(PagePreview).GetMethod("Handle_doubleBufferedPanel1_MouseUp", Any).Invoke(preview, new object[] { panel, new MouseEventArgs(MouseButtons.Left, 1, panel.ClientSize.Width / 2, 15, 0) });
            Assert.Equal(0, lc.ActivePageIndex);
        }

        // J30: a page whose map holds a point layer duplicated: the copy's map holds the layer with its red symbol
        // (the renderer's symbol key was looked up in an empty key table).
        [Fact]
        public void LayoutNavigationDuplicatePage_OfAMapWithAPointLayer_CopiesTheLayerWithItsSymbol()
        {
            _started.NewProject();
            Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            _started.App.Project.LoadResource(shops);
            int shop = shops.AddGeoObject(new[] { new Point(8500000, 50000000) });
            GuiComponentAccessor.Instance.ActivatedMap.InsertSorted(shops).Presentations.Individual.SetSymbol(shop, new RgSymbol { Color = Color.Red, UsesOriginalColor = false }, AttributeUpdateType.OnlyColor);
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Tool("LayoutNavigationDuplicatePage");
            Layout layout = lc.ApiLayout;
            Assert.Equal(2, layout.PageCount);
            MapLayer copy = ((Map)layout.GetPage(1).Element(0)).MapLayers.Cast<MapLayer>().Single(ml => ml.Layer.Key == shops.Key);
            Assert.Equal(Color.Red.ToArgb(), copy.Presentations.Individual.GetSymbol(shop).Color.ToArgb());
        }

        // J30: a page whose map has a scale bar and a north arrow duplicated: their copies follow the copy's map (each
        // reported the key of the map it follows as a map's own key; the second threw: an item with the same key)
        [Fact]
        public void LayoutNavigationDuplicatePage_OfAMapWithAScaleBarAndANorthArrow_TiesThemToTheCopysMap()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = (Map)lc.ActivePage.Element(0);
            lc.ApiLayout.StartTransaction("TA_Insert");
            lc.ActivePage.AddMapScale(new RECTANGLE(1000, 4000, 6000, 2000), map, MapScaleDescription.CreateDefault());
            lc.ActivePage.AddNorthArrow(new RECTANGLE(7000, 4000, 9000, 2000), map, NorthArrowDescription.CreateDefault());
            lc.ApiLayout.CommitTransaction();
            Tool("LayoutNavigationDuplicatePage");
            Page copy = lc.ApiLayout.GetPage(1);
            Assert.Equal(new[] { copy.Element(0).Key, copy.Element(0).Key }, new[] { ((MapScaleElement)copy.Element(1)).Map.Key, ((NorthArrowElement)copy.Element(2)).Map.Key });
        }

        // A drag with the left button on the layout control from one pixel to another (the control tracks the
        // button from its press: the move and the release are posted before it).
        static void Drag(LayoutControl lc, Point from, Point to)
        {
            PostedInput.Post(lc.DisplayControl, Win.WM_MOUSEMOVE, to);
            PostedInput.Post(lc.DisplayControl, Win.WM_LBUTTONUP, to);
            typeof(LayoutControl).GetMethod("Handle_pictLayout_MouseDown", Any).Invoke(lc, new object[] { lc.DisplayControl, new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0) });
        }

        // J32 paste format on a map: the format of the text selected in the map's text layer, picked up by Paste format, goes
        // to the text clicked next, also after an earlier text was deleted (the format was read by the selected text's index
        // as if it were its key: the deleted or another text's format was pasted)
        [Fact]
        public void EditPasteFormat_OfATextOnTheMap_GivesTheSelectedTextsFontToTheClickedText()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = (Map)lc.ActivePage.Element(0);
            lc.ActiveMap = map;
            Layer texts = _started.App.Project.NewLayer("Texts", SymeLor.GeoMarketing.Api.LayerType.Object, null);
            _started.App.Project.LoadResource(texts);
            MapLayer mapLayer = map.WorkLayer = map.InsertSorted(texts);
            RECTANGLE[] boxes = { new RECTANGLE(2000, 20000, 6000, 18000), new RECTANGLE(8000, 20000, 12000, 18000), new RECTANGLE(14000, 20000, 18000, 18000) };
            TextElement[] elements = boxes.Select(b => texts.AddText(map.LayoutToProjected(b), map.Projection, "Sales", new RgFont())).ToArray();
            texts.SelectObjectByKey(elements[0].Key, true);
            texts.DeleteObjects(-2);
            RgFont bold = new RgFont { Size = 20, Style = FontStyle.Bold };
            mapLayer.Presentations.Individual.SetFont(elements[2].Key, bold, AttributeUpdateType.All);
            texts.SelectObjectByKey(elements[2].Key, true);

            Tool("EditPasteFormat");
            Point at = lc.DisplayContext.ToPixel(new Point(10000, 19000));
            Drag(lc, at, at);
            Assert.Equal(FontStyle.Bold, mapLayer.Presentations.Individual.GetFont(elements[1].Key).Style);
        }

        // J31: the page numbering auto text dragged on the second page shows "2 / 2" (the tool inserted
        // [PageNumbering], which no layout text replaces).
        [Fact]
        public void InsertAutoTextPageNumbering_ShowsThePagesPositionAndCount()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Tool("LayoutNavigationInsertPage");
            Application.DoEvents();
            Assert.Equal("2 / 2", PageNumbering(lc));
        }

        // J31: on the last of five pages in two sections (3 + 2, the fourth page made a section) the page numbering
        // shows "5 / 5" (it showed the page's place in its section, "2 / 5").
        [Fact]
        public void InsertAutoTextPageNumbering_InTheSecondSection_ShowsThePagesPositionInTheLayout()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            foreach (string tool in new[] { "LayoutNavigationInsertPage", "LayoutNavigationInsertPage", "LayoutNavigationInsertPage", "LayoutNavigationNewSection", "LayoutNavigationInsertPage" })
                Tool(tool);
            Application.DoEvents();
            Assert.Equal("5 / 5", PageNumbering(lc));
        }

        // The page numbering auto text dragged on the active page, as the page shows it.
        static string PageNumbering(LayoutControl lc)
        {
            Tool("InsertAutoTextPageNumbering");
            Drag(lc, lc.DisplayContext.ToPixel(new Point(1000, 14000)), lc.DisplayContext.ToPixel(new Point(9000, 12000)));

            TextElement text = (TextElement)lc.ActivePage.GetElementAt(new Point(2000, 13000));
            object page = typeof(Page).GetField("_InternalPage", Any).GetValue(lc.ActivePage);
            object layout = typeof(Layout).GetField("_backendLayout", Any).GetValue(lc.ApiLayout);
            MethodInfo substitute = page.GetType().Assembly.GetType("SymeLor.GeoMarketing.Backend.TextHelperClass", true).GetMethod("Substitute", Any);
            return (string)substitute.Invoke(null, new[] { text.Text, layout, page, page });
        }

        [Fact]
        public void FastFormatFontBigger_EnlargesTheSelectedText()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActivePage.Element(0).Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            TextElement text = lc.ActivePage.AddText(new RECTANGLE(1000, 10000, 10000, 8000), "Sales", new RgFont());
            float size = text.Font.Size;
            lc.ActiveMap = null;
            lc.SelectElement(text.Key, true);
            Tool("FastFormatFontBigger");
            Assert.Equal(size / 0.9f, text.Font.Size, 2);
        }

        // J32: the ribbon's font box shows the selected text's font (its list of fonts was filled only when
        // a replaced menu was restored, so it stayed empty from the start)
        [Fact]
        public void SelectedText_ShowsItsFontInTheRibbonsFontBox()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActivePage.Element(0).Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            TextElement text = lc.ActivePage.AddText(new RECTANGLE(1000, 10000, 10000, 8000), "Sales", new RgFont { FontFamily = FontFamily.GenericSerif.Name });
            lc.ActiveMap = null;
            lc.SelectElement(text.Key, true);
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            object toolbar = gm.GetType().GetProperty("Toolbar", Any).GetValue(gm);
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            Assert.Equal(text.Font.FontFamily, ((ComboBoxTool)manager.Tools["FastFormatFontFamily"]).Value);
        }

        // J31: a table of contents dragged on the page (selected) shows its 12 pt in the ribbon's font size box (the TOC's
        // Font gave the size in layout units: 423.33)
        [Fact]
        public void InsertTOC_ShowsItsFontSizeInPointsInTheRibbonsFontSizeBox()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActivePage.Element(0).Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            Application.DoEvents();
            Tool("InsertTOC");
            Drag(lc, lc.DisplayContext.ToPixel(new Point(1000, 14000)), lc.DisplayContext.ToPixel(new Point(9000, 9000)));
            TOCElement toc = (TOCElement)lc.ActivePage.GetElementAt(new Point(2000, 13500));
            Assert.Equal(new[] { toc.Key }, lc.SelectedObjectKeys);
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            object toolbar = gm.GetType().GetProperty("Toolbar", Any).GetValue(gm);
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            Assert.Equal(toc.TocFormat.ContentFormats[0].Font.Size, float.Parse(((ComboBoxTool)manager.Tools["FastFormatFontSize"]).Text), 2);
        }

        // J31: a table of contents dragged on the master page adds nothing, as a table does there (Page.AddTOC refused
        // it: 'Action not allowed' out of the click, the program's unexpected-error window)
        [Fact]
        public void InsertTOC_DraggedOnTheMasterPage_AddsNothing()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ShowMasterPage = true;
            Tool("InsertTOC");
            Drag(lc, lc.DisplayContext.ToPixel(new Point(1000, 14000)), lc.DisplayContext.ToPixel(new Point(9000, 9000)));
            Assert.Equal(0, lc.ActivePage.Section.MasterPage.ElementCount);
            lc.ShowMasterPage = false;
        }

        // J31: Insert Table of Contents in a layout that has one says that a layout holds only one and leaves the select
        // tool (the drag's Page.AddTOC refused the second: 'Action not allowed' out of the click)
        [Fact]
        public void InsertTOC_InALayoutThatHasOne_SaysOnlyOneIsAllowed()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActivePage.AddTOC(new RECTANGLE(1000, 8000, 9000, 3000), TOCFormat.CreateDefault());
            Tool("EditSelectClick");
            Assert.Equal(1, ModalDialogs.Close("MessageBoxForm", () => Tool("InsertTOC")));
            Assert.Equal(LayoutClickType.Select, lc.ClickType);
        }

        // J32: the ribbon's paragraph style box shows the selected text's heading level (its list was filled
        // only when a replaced menu was restored, as the font box's was)
        [Fact]
        public void SelectedHeading_ShowsItsLevelInTheRibbonsParagraphStyleBox()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActivePage.Element(0).Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            TextElement text = lc.ActivePage.AddText(new RECTANGLE(1000, 10000, 10000, 8000), "Sales", new RgFont { FontFamily = FontFamily.GenericSerif.Name });
            text.HeadingLevel = TextElementCategory.Heading2;
            lc.ActiveMap = null;
            lc.SelectElement(text.Key, true);
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            object toolbar = gm.GetType().GetProperty("Toolbar", Any).GetValue(gm);
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            Assert.Equal(2, ((ComboBoxTool)manager.Tools["FastFormatParagraphStyle"]).SelectedIndex);
        }

        // J31: with the new project's map active and empty, a rectangle dragged on the page below it is added (the pointer's
        // move over the page set the tool back to Select, as for a map tool on an empty map: nothing was added)
        [Fact]
        public void InsertRect_WithAnEmptyMapActive_DraggedOnThePage_AddsTheRectangle()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = (Map)lc.ActivePage.Element(0);
            map.Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            lc.ActiveMap = map;
            Application.DoEvents();
            Assert.True(map.IsEmpty);

            Tool("InsertRect");
            Point from = lc.DisplayContext.ToPixel(new Point(1000, 3000));
            typeof(LayoutControl).GetMethod("Handle_pictLayout_MouseMove", Any).Invoke(lc, new object[] { lc.DisplayControl, new MouseEventArgs(MouseButtons.None, 0, from.X, from.Y, 0) });
            Drag(lc, from, lc.DisplayContext.ToPixel(new Point(7000, 1000)));

            Assert.IsType<RectangleElement>(lc.ActivePage.GetElementAt(new Point(4000, 2000)));
        }

        [Fact]
        public void InsertMapScale_DraggedBelowTheMap_AddsTheMapsScaleThere()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = (Map)lc.ActivePage.Element(0);
            map.Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            Application.DoEvents();

            Tool("InsertMapScale");
            Drag(lc, lc.DisplayContext.ToPixel(new Point(1000, 3000)), lc.DisplayContext.ToPixel(new Point(7000, 1000)));

            MapScaleElement scale = (MapScaleElement)lc.ActivePage.GetElementAt(new Point(4000, 2000));
            Assert.Equal(map.Key, scale.Map.Key);
            Assert.Equal(LayoutClickType.Select, lc.ClickType);
        }

        // J31: a north arrow or a map dragged in the map view (wider than the page) past the page's right edge
        // stops at that edge (the drag was limited to the shown map, and the page refused the element: the
        // program ended).
        [Theory]
        [InlineData("InsertNorthArrow", typeof(NorthArrowElement))]
        [InlineData("InsertMap", typeof(Map))]
        public void InsertElement_DraggedInTheMapViewPastThePage_StopsAtThePagesEdge(string tool, Type element)
        {
            _started.NewProject();
            Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            _started.App.Project.LoadResource(shops);
            GuiComponentAccessor.Instance.ActivatedMap.InsertSorted(shops);
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Application.DoEvents();
            int right = lc.ActivePage.Section.Size.Width;
            Assert.True(lc.IsMapMaximized && lc.DisplayContext.LayoutRectangle.Right > right + 500);
            Func<int> count = () => Enumerable.Range(0, lc.ActivePage.ElementCount).Count(i => element.IsInstanceOfType(lc.ActivePage.Element(i)));
            int before = count();

            Tool(tool);
            Drag(lc, lc.DisplayContext.ToPixel(new Point(right - 2000, 3000)), lc.DisplayContext.ToPixel(new Point(right + 500, 1000)));

            Assert.Equal(before + 1, count());
            Assert.Equal(LayoutClickType.Select, lc.ClickType);
        }

        // J31: a legend dragged in the map view past the page's right edge stops at that edge (it was placed past it,
        // partly or wholly off the page, where the page neither shows nor prints it)
        [Fact]
        public void InsertLegend_DraggedInTheMapViewPastThePage_StopsAtThePagesEdge()
        {
            _started.NewProject();
            Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            _started.App.Project.LoadResource(shops);
            GuiComponentAccessor.Instance.ActivatedMap.InsertSorted(shops);
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Application.DoEvents();
            int right = lc.ActivePage.Section.Size.Width;
            Assert.True(lc.IsMapMaximized && lc.DisplayContext.LayoutRectangle.Right > right + 500);

            Tool("InsertLegend");
            Drag(lc, lc.DisplayContext.ToPixel(new Point(right - 2000, 3000)), lc.DisplayContext.ToPixel(new Point(right + 500, 1000)));

            MapLegendElement legend = Enumerable.Range(0, lc.ActivePage.ElementCount).Select(i => lc.ActivePage.Element(i)).OfType<MapLegendElement>().Single();
            Assert.Equal(right, legend.Rectangle.Right);
        }

        // J31 a legend the user drags on the page shows the active map's layers.
        [Fact]
        public void InsertLegend_DraggedBelowTheMap_ShowsTheMapsLayer()
        {
            _started.NewProject();
            Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            _started.App.Project.LoadResource(shops);
            GuiComponentAccessor.Instance.ActivatedMap.InsertSorted(shops);
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = (Map)lc.ActivePage.Element(0);
            map.Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            lc.ActiveMap = map;
            Application.DoEvents();

            Tool("InsertLegend");
            Drag(lc, lc.DisplayContext.ToPixel(new Point(1000, 14000)), lc.DisplayContext.ToPixel(new Point(9000, 7000)));

            MapLegendElement legend = (MapLegendElement)lc.ActivePage.GetElementAt(new Point(5000, 10000));
            Assert.True(legend.IsMapItemShown(map.MapLayers[0]));
            // A layer the user hides stays listed, and is no longer shown.
            legend.SetMapItemShown(map.MapLayers[0], false, false);
            Assert.False(legend.IsMapItemShown(map.MapLayers[0]));
            object inner = typeof(LayoutElement).GetProperty("InternalLayoutElement", Any).GetValue(legend);
            Assert.False((bool)inner.GetType().GetMethod("Shows", Any).Invoke(inner, new[] { map.MapLayers[0].BackendMapLayer }));
        }

        // J31 the table's cell format, confirmed without a change, keeps the cells' fill (the dialog
        // was shown unloaded, and its empty fill turned every cell transparent).
        [Fact]
        public void FormatTableCells_ConfirmedUnchanged_KeepsTheCellsFill()
        {
            _started.NewProject();
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActiveMap = null;
            lc.SelectAllElements(false);
            Clipboard.SetText("a\tb\r\nc\td");
            lc.ClipboardPaste();
            Application.DoEvents();
            TableElement table = Enumerable.Range(0, lc.ActivePage.ElementCount).Select(i => lc.ActivePage.Element(i)).OfType<TableElement>().Single();
            RgCellFormat blue = table.GetSingeCellFormat(0, 0);
            blue.Background = new RgBrush(Color.Blue);
            table.ApplyCellFormat(blue, new TableArea(0, 1, 0, 1));
            lc.SelectAllElements(false);
            lc.SelectElement(table.Key, true);

            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            ModalDialogs.Answer(() => gm.GetType().GetMethod("FormatTableCells", Any).Invoke(gm, null),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "frmCellFormat", form => ((Button)form.Controls.Find("btnOK", true)[0]).PerformClick() } });
            Assert.Equal(Color.Blue.ToArgb(), table.GetSingeCellFormat(1, 1).Background.ForeColor.ToArgb());
        }

        // J31 a chart dragged right beside the table just inserted (still selected): the drag
        // starts where a dirty table's update button would stand, which this table does not show.
        [Fact]
        public void InsertChart_DraggedBesideTheSelectedNewTable_AddsTheChart()
        {
            _started.NewProject();
            Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            _started.App.Project.LoadResource(shops);
            Column sales = shops.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            shops.BeginSetValues(new[] { sales });
            shops.SetValue(shops.AddGeoObject(new[] { new Point(8500000, 50000000) }), sales.Index, 80);
            shops.EndSetValues();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.WorkLayer = map.InsertSorted(shops);
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActivePage.Element(0).Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            Application.DoEvents();

            Tool("InsertTable");
            Drag(lc, lc.DisplayContext.ToPixel(new Point(1500, 14000)), lc.DisplayContext.ToPixel(new Point(9000, 9000)));
            TableElement table = (TableElement)lc.ActivePage.GetElementAt(new Point(2000, 13500));
            Assert.Equal(new[] { table.Key }, lc.SelectedObjectKeys);
            Tool("InsertChart");
            RECTANGLE box = table.GetRectangle(lc.ActivePage);
            Point beside = lc.DisplayContext.ToPixel(new Point(Math.Max(box.Left, box.Right), Math.Max(box.Top, box.Bottom)));
            beside.Offset(10, 4);
            Drag(lc, beside, new Point(beside.X + 150, beside.Y + 100));

            Assert.IsType<ChartElement>(lc.ActivePage.GetElementAt(lc.DisplayContext.ToLayout(new Point(beside.X + 75, beside.Y + 50))));
            Assert.Equal(LayoutClickType.Select, lc.ClickType);
        }

        // J29: a file that is no layout file (text, empty, another kind of file) or a cut one is
        // refused with the program's message, from the file menu and as a template.
        [Theory]
        [InlineData("text", false)]
        [InlineData("empty", true)]
        [InlineData("program", false)]
        [InlineData("cut", true)]
        public void ImportLayoutFromFile_RefusesAFileWithoutALayout_WithTheProgramsMessage(string kind, bool asTemplate)
        {
            _started.NewProject();
            string file = Path.Combine(_started.Dir, kind + ".layout");
            if (kind == "text")
                File.WriteAllText(file, "this is not a layout\n");
            else if (kind == "empty")
                File.WriteAllBytes(file, new byte[0]);
            else if (kind == "program")
                File.Copy(typeof(Layout).Assembly.Location, file);
            else
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    _started.App.Project.ExportLayout(_started.App.Project.Layouts[0], ms, asTemplate, true, "Cut");
                    File.WriteAllBytes(file, ms.ToArray().Take((int)ms.Length / 2).ToArray());
                }
            }
            int layouts = _started.App.Project.Layouts.Count;
            string message = null;
            bool opened = false;
            // answers the file dialog with the file, as the user types it, and reads the message box
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    FieldInfo owner = f.GetType().GetField("owner", Any), text = f.GetType().GetField("msgbox_text", Any);
                    FileDialog dialog = owner == null ? null : owner.GetValue(f) as FileDialog;
                    if (dialog != null && f.Visible && !opened)
                        opened = ModalDialogs.Choose(dialog, file);
                    else if (text != null && f.Visible)
                    {
                        message = (string)text.GetValue(f);
                        f.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
                gm.GetType().GetMethod("Handle_ProjectExplorer_ImportLayout", Any).Invoke(gm, new object[] { new object[] { asTemplate, _started.App.Project.Layouts[0].Folder.Key } });
            }
            finally
            {
                timer.Dispose();
            }
            Assert.Contains("Import Layout " + file, message);
            Assert.Equal(layouts, _started.App.Project.Layouts.Count);
        }

        // J32: the fast format pen and symbol popups list the pens and symbols of the shipped
        // palette; a row clicked closes the popup with its menus and gives the work layer its symbol,
        // or, with no map active, the selected element its pen.
        [Fact]
        public void FastFormatPenAndSymbolPopups_OfferThePalette_AndARowFormatsTheSelection()
        {
            _started.NewProject();
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            // The program loads the palette shipped beside it at its start; the test runner is
            // elsewhere, so it is loaded as the palette load tool does after its file dialog.
            Assert.True(PaletteManager.GetManager().LoadPalette(Path.Combine(Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "palettes", "palette.pal")));
            gm.GetType().GetMethod("ReinitPalette", Any).Invoke(gm, null);
            Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            _started.App.Project.LoadResource(shops);
            int shop = shops.AddGeoObject(new[] { new Point(8500000, 50000000) });
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            MapLayer mapLayer = map.WorkLayer = map.InsertSorted(shops);
            // the ribbon tab that holds the tool opens, then its group, then the tool's popup; the row is clicked
            // and the popup closes; asked whether all objects take it, the user says yes
            MenuStrip ribbon = (MenuStrip)GuiComponentAccessor.Instance.MdiParent.Controls.Find("RibbonMenuStrip", true)[0];
            Func<string, ListBox> open = key =>
            {
                // as before a user's click, the ribbon rebuild the program posted (new project, palette, layout window) runs first
                Application.DoEvents();
                foreach (ToolStripMenuItem tab in ribbon.Items.OfType<ToolStripMenuItem>())
                {
                    tab.ShowDropDown();
                    // the tab's groups are its sub-menus
                    foreach (ToolStripMenuItem group in tab.DropDownItems.OfType<ToolStripMenuItem>())
                    {
                        ToolStripDropDownItem tool = group.DropDownItems.OfType<ToolStripDropDownItem>().FirstOrDefault(i => i.Tag != null && i.Tag.ToString() == key);
                        if (tool != null)
                        {
                            group.ShowDropDown();
                            tool.ShowDropDown();
                            return tool.DropDown.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<ListBox>()).Single();
                        }
                    }
                    tab.HideDropDown();
                }
                return null;
            };
            Action<ListBox, int> pick = (list, row) => ModalDialogs.Answer(() =>
            {
                Rectangle r = list.GetItemRectangle(row);
                typeof(Control).GetMethod("OnMouseClick", Any).Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, r.X + 5, r.Y + r.Height / 2, 0) });
                Assert.DoesNotContain(ribbon.Items.OfType<ToolStripMenuItem>(), tab => tab.DropDown.Visible);
            }, new System.Collections.Generic.Dictionary<string, Action<Form>> { { "MessageBoxForm", form => form.DialogResult = DialogResult.Yes } });

            ListBox symbols = open("FastFormatSymbol");
            Assert.Equal(6, symbols.Items.Count);
            pick(symbols, 2);
            Assert.Equal(((RgSymbol)symbols.Items[2]).Color.ToArgb(), mapLayer.Presentations.Individual.GetSymbol(shop).Color.ToArgb());

            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            RectangleElement box = lc.ActivePage.AddRectangle(new RECTANGLE(12000, 10000, 16000, 6000));
            lc.ActiveMap = null;
            lc.SelectAllElements(false);
            lc.SelectElement(box.Key, true);
            ListBox pens = open("FastFormatPen");
            Assert.Equal(6, pens.Items.Count);
            pick(pens, 4);
            Assert.True(((RgPen)pens.Items[4]).MembersEqual(box.Pen));
        }

        // J19, J32: a width or size picked in its fast format list keeps the colour that the line
        // layer's pen, the point layer's symbol and the layout element's pen have, not the format
        // pane's.
        [Fact]
        public void FastFormatPenWidthAndSymbolSize_KeepTheColourOfTheSelection()
        {
            _started.NewProject();
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            object toolbar = gm.GetType().GetProperty("Toolbar", Any).GetValue(gm);
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            // the row of the tool's list is clicked; asked whether the layer shows its own formats, the user says yes
            Action<string, float> pick = (key, value) => ModalDialogs.Answer(() =>
            {
                ListBox list = manager.Tools[key].Control.Controls.OfType<ListBox>().Single();
                Rectangle r = list.GetItemRectangle(list.Items.IndexOf(value));
                typeof(Control).GetMethod("OnMouseClick", Any).Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, r.X + 5, r.Y + r.Height / 2, 0) });
            }, new System.Collections.Generic.Dictionary<string, Action<Form>> { { "MessageBoxForm", form => form.DialogResult = DialogResult.Yes } });
            Map map = GuiComponentAccessor.Instance.ActivatedMap;

            Layer roads = _started.App.Project.NewLayer("Roads", SymeLor.GeoMarketing.Api.LayerType.Line, null);
            _started.App.Project.LoadResource(roads);
            int road = roads.AddGeoObject(new[] { new Point(8400000, 49900000), new Point(8500000, 50100000) });
            MapLayer roadLayer = map.WorkLayer = map.InsertSorted(roads);
            roads.SelectAll(true);
            roadLayer.Presentations.Individual.SetPen(road, new RgPen(Color.Blue), AttributeUpdateType.All);
            pick("FastFormatPenWidth", 2f);
            Assert.Equal(Color.Blue.ToArgb(), roadLayer.Presentations.Individual.GetPen(road).Color.ToArgb());
            Assert.Equal(2f, roadLayer.Presentations.Individual.GetPen(road).Size, 3);

            Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            _started.App.Project.LoadResource(shops);
            int shop = shops.AddGeoObject(new[] { new Point(8500000, 50000000) });
            MapLayer shopLayer = map.WorkLayer = map.InsertSorted(shops);
            // the layer chosen in the layer list, which the formats go to
            object layers = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            layers.GetType().GetProperty("SelectedMapElements").SetValue(layers, new System.Collections.ObjectModel.Collection<MapElement> { shopLayer });
            shops.SelectAll(true);
            shopLayer.Presentations.Individual.SetSymbol(shop, new RgSymbol { Color = Color.Red, UsesOriginalColor = false }, AttributeUpdateType.OnlyColor);
            pick("FastFormatSymbolSize", 4f);
            Assert.Equal(Color.Red.ToArgb(), shopLayer.Presentations.Individual.GetSymbol(shop).Color.ToArgb());
            Assert.Equal(4f, shopLayer.Presentations.Individual.GetSymbol(shop).Size, 3);

            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            RectangleElement box = lc.ActivePage.AddRectangle(new RECTANGLE(12000, 10000, 16000, 6000));
            lc.ActiveMap = null;
            lc.SelectAllElements(false);
            lc.SelectElement(box.Key, true);
            box.Pen = new RgPen(Color.Blue);
            pick("FastFormatPenWidth", 2f);
            Assert.Equal(Color.Blue.ToArgb(), box.Pen.Color.ToArgb());
            Assert.Equal(2f, box.Pen.Size, 3);
        }

        // J32: a colour picked in the fast format fill colour popup closes the popup with its menus
        // and fills the selected element with it.
        [Fact]
        public void FastFormatSolidBrushPopup_APickClosesTheMenus_AndFillsTheSelection()
        {
            _started.NewProject();
            // the palette shipped beside the program, loaded as the palette load tool does
            Assert.True(PaletteManager.GetManager().LoadPalette(Path.Combine(Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "palettes", "palette.pal")));
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gm.GetType().GetMethod("ReinitPalette", Any).Invoke(gm, null);
            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            RectangleElement box = lc.ActivePage.AddRectangle(new RECTANGLE(12000, 10000, 16000, 6000));
            lc.ActiveMap = null;
            lc.SelectAllElements(false);
            lc.SelectElement(box.Key, true);
            Application.DoEvents();
            // the Start tab, its format group and the tool's popup open as the user opens them
            MenuStrip ribbon = (MenuStrip)GuiComponentAccessor.Instance.MdiParent.Controls.Find("RibbonMenuStrip", true)[0];
            ToolStripDropDownItem tool = null;
            foreach (ToolStripMenuItem tab in ribbon.Items.OfType<ToolStripMenuItem>())
            {
                tab.ShowDropDown();
                foreach (ToolStripMenuItem group in tab.DropDownItems.OfType<ToolStripMenuItem>())
                {
                    tool = group.DropDownItems.OfType<ToolStripDropDownItem>().FirstOrDefault(i => i.Tag != null && i.Tag.ToString() == "FastFormatSolidBrush");
                    if (tool != null) { group.ShowDropDown(); tool.ShowDropDown(); break; }
                }
                if (tool != null) break;
                tab.HideDropDown();
            }
            Control palette = tool.DropDown.Controls.Find("pnlColors", true)[0];
            Control colors = palette.Parent.Parent;
            Point cell = SymeLor.GeoMarketing.Gui.Properties.PaletteTools.GetColorPosition(1, 2, SymeLor.GeoMarketing.Gui.Properties.PaletteTools.CreateColorPaletteDisplayParams(palette.Size, (System.Collections.ArrayList)colors.GetType().GetField("_colorPalette", Any).GetValue(colors)));
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, cell.X + 2, cell.Y + 2, 0);
            typeof(Control).GetMethod("OnMouseDown", Any).Invoke(palette, new object[] { click });
            typeof(Control).GetMethod("OnMouseUp", Any).Invoke(palette, new object[] { click });

            Assert.DoesNotContain(ribbon.Items.OfType<ToolStripMenuItem>(), tab => tab.DropDown.Visible);
            Assert.Equal(((Color)colors.GetType().GetProperty("SelectedColor").GetValue(colors)).ToArgb(), box.Brush.ForeColor.ToArgb());
        }

        // J26: with a layer chosen in the map's layer list, Ctrl held and another layer pressed, the press adds that layer to the
        // chosen ones, which a drag then takes: the press with Ctrl left the selection as it was (the chosen layer was moved alone)
        [Fact]
        public void LayerList_ALayerPressedWithCtrlHeld_JoinsTheChosenLayers()
        {
            TreeView tree;
            Rectangle d;
            object list = LayerListWithAChosen(out tree, out d);
            string chosen;
            // the X server's Ctrl key press, then the left button's press on D with Ctrl held (state 4), sent to the list's window
            long ctrl = XInput.Keycode(0xFFE3), x = d.X + 5, y = d.Y + d.Height / 2;
            try
            {
                XInput.Send(tree, 500, 2, x, y, ctrl << 32);
                XInput.Send(tree, 500, 4, x, y, 4 | 1L << 32);
                chosen = Chosen(list);
            }
            finally
            {
                XInput.Send(tree, 500, 5, x, y, 4 | 256 | 1L << 32, 3, x, y, 4 | ctrl << 32);
            }

            Assert.Equal("A D", chosen);
        }

        // J26 issue 163: with two layers chosen in the map's layer list, a click on the highlighted one chooses it alone and a click with
        // Ctrl takes it out, neither opening its rename box: the tree view selects nothing on its own selected node (both stayed chosen
        // and the rename box opened)
        [Fact]
        public void LayerList_TheHighlightedOfTwoChosenLayersClicked_IsChosenAloneOrWithCtrlTakenOut()
        {
            TreeView tree;
            Rectangle d;
            object list = LayerListWithAChosen(out tree, out d);
            long ctrl = XInput.Keycode(0xFFE3), x = d.X + 5, y = d.Y + d.Height / 2;
            // D clicked with Ctrl joins A and is the highlighted one, clicked with Ctrl again, once more, then clicked alone (each more than the double-click time after the last)
            // (each a pixel right of the last: the events sent have no time, the tree takes a second click at the same point for a double click)
            Action<long> click = state =>
            {
                if (state != 0) XInput.Send(tree, 100, 2, x, y, ctrl << 32);
                XInput.Send(tree, 800, 4, ++x, y, state | 1L << 32, 5, x, y, state | 256 | 1L << 32);
                if (state != 0) XInput.Send(tree, 100, 3, x, y, state | ctrl << 32);
            };
            string[] seen = new string[2];
            try
            {
                click(4);
                click(4);
                seen[0] = Chosen(list) + (tree.Controls.OfType<TextBox>().Any(b => b.Visible) ? " renamed" : "");
                click(4);
                click(0);
                seen[1] = Chosen(list) + (tree.Controls.OfType<TextBox>().Any(b => b.Visible) ? " renamed" : "");
            }
            finally
            {
                if (tree.SelectedNode != null && tree.SelectedNode.IsEditing) tree.SelectedNode.EndEdit(true);
            }

            Assert.Equal(new[] { "A", "D" }, seen);
        }

        // A new project's map with layers A and D, A chosen in the map's layer list: the list, its tree and D's place
        object LayerListWithAChosen(out TreeView tree, out Rectangle d)
        {
            _started.NewProject();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            MapLayer[] layers = new[] { "A", "D" }.Select(name =>
            {
                Layer layer = _started.App.Project.NewLayer(name, SymeLor.GeoMarketing.Api.LayerType.Point, null);
                _started.App.Project.LoadResource(layer);
                return map.InsertSorted(layer);
            }).ToArray();
            object list = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            tree = (TreeView)list.GetType().GetField("treeLayers", Any).GetValue(list);
            list.GetType().GetProperty("SelectedMapElements").SetValue(list, new System.Collections.ObjectModel.Collection<MapElement> { layers[0] });
            d = ((Infragistics.Win.UltraWinTree.UltraTree)tree).GetNodeByKey(layers[1].Key).Bounds;
            return list;
        }

        // The names of the layers chosen in the map's layer list, in order of their names
        static string Chosen(object list)
        {
            return string.Join(" ", ((System.Collections.ObjectModel.Collection<MapElement>)list.GetType().GetProperty("SelectedMapElements").GetValue(list)).Cast<MapLayer>().Select(l => l.Layer.Name).OrderBy(n => n));
        }

        [Fact]
        public void FastFormatting_AppliesTheSymbolTheEffectsAndTheOrderToTheSelection()
        {
            _started.NewProject();
            Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            _started.App.Project.LoadResource(shops);
            int shop = shops.AddGeoObject(new[] { new Point(8500000, 50000000) });
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            MapLayer mapLayer = map.WorkLayer = map.InsertSorted(shops);
            shops.SelectAll(true);
            RgSymbol symbol = RgSymbol.CreateDefault();
            symbol.Color = Color.Green;
            symbol.UsesOriginalColor = false;
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            ModalDialogs.Close("MessageBoxForm", () => gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "FastFormatSymbol", new object[] { symbol } }));
            Assert.Equal(Color.Green.ToArgb(), mapLayer.Presentations.Individual.GetSymbol(shop).Color.ToArgb());

            Tool("ViewLayout");
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            lc.ActivePage.Element(0).Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            TextElement text = lc.ActivePage.AddText(new RECTANGLE(1000, 10000, 10000, 8000), "Sales", new RgFont { Size = 40, BackColor = Color.Yellow });
            RectangleElement box = lc.ActivePage.AddRectangle(new RECTANGLE(12000, 10000, 16000, 6000));
            lc.ActiveMap = null;
            lc.SelectElement(text.Key, true);
            object toolbar = gm.GetType().GetProperty("Toolbar", Any).GetValue(gm);
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            Action<string> click = key => typeof(ToolBase).GetMethod("PerformClick", Any).Invoke(manager.Tools[key], null);
            // the toolbar shows a font without effect, the user clicks Boxed
            // and the page shows each effect in the text's yellow background: none without effect,
            // a box around the text, a thin ring around its letters
            Bitmap image = (Bitmap)typeof(LayoutControl).GetField("_cachedImage", Any).GetValue(lc);
            Point from = lc.DisplayContext.FromLayoutToClipBoxPixel(new Point(1000, 10000)), to = lc.DisplayContext.FromLayoutToClipBoxPixel(new Point(10000, 8000));
            // near yellow, as the anti-aliased ring's pixels differ by machine
            Func<Color, bool> nearYellow = c => c.R > 200 && c.G > 200 && c.B < 80;
            Func<int> yellow = () => Enumerable.Range(from.X, to.X - from.X).Sum(x => Enumerable.Range(from.Y, to.Y - from.Y).Count(y => nearYellow(image.GetPixel(x, y))));
            toolbar.GetType().GetMethod("SetFastFormat_FontEffect", Any).Invoke(toolbar, new object[] { RegioFontEffect.None });
            Assert.Equal(0, yellow());
            click("FastFormatCaptionBoxed");
            Assert.Equal(RegioFontEffect.Rectangle, text.Font.Effect);
            int boxed = yellow();
            click("FastFormatFontHalo");
            Assert.Equal(RegioFontEffect.Halo, text.Font.Effect);
            int halo = yellow();
            Assert.InRange(halo, 1, boxed / 3);

            lc.SelectAllElements(false);
            lc.SelectElement(box.Key, true);
            Tool("FormatOrderToBack");
            Assert.Equal(0, lc.ActivePage.GetElementIndex(box.Key));
        }
    }
}
