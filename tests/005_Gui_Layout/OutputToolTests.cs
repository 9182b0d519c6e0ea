using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Gui;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J34 printing, J36 the map by e-mail and J39 full screen and slideshow, clicked through the ribbon's
    /// tool dispatch of the started program (no printer and no mail client here).
    /// </summary>
    [Collection("Started program")]
    public class OutputToolTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly StartedProgram _started;

        public OutputToolTests(StartedProgram started)
        {
            _started = started;
        }

        private static object GuiManager()
        {
            return typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
        }

        private static void Tool(string key)
        {
            object gm = GuiManager();
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { key, new object[0] });
        }

        [Fact]
        public void PrintPopupOpensWithoutAPrinter_ItsPrintSaysSo_AndPrintMultipleLayoutsOffersTheLayouts()
        {
            _started.NewProject();
            object toolbar = GuiManager().GetType().GetProperty("Toolbar", Any).GetValue(GuiManager());
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            PopupControlContainerTool print = (PopupControlContainerTool)manager.Tools["FilePrint"];
            Assert.NotNull(print.Control);
            // opened from the File menu, it rereads the printers for the active layout
            Assert.True((bool)typeof(UltraToolbarsManager).GetMethod("OnBeforeToolDropdown", Any).Invoke(manager, new object[] { print }));
            // its Print button says that there is no printer (the print controller threw, and the program ended)
            Assert.Equal(1, ModalDialogs.Close("MessageBoxForm", () => ((Button)print.Control.Controls.Find("btnPrint", true)[0]).PerformClick()));
            Assert.Equal(1, ModalDialogs.Close("frmPrintSelected", () => Tool("FilePrintMultipleLayouts")));
        }

        // J34: the print popup without a printer offers no All pages (the sheets to show all of are unset: ticking it ended the program)
        [Fact]
        public void PrintPopupWithoutAPrinter_OffersNoAllPages()
        {
            _started.NewProject();
            object toolbar = GuiManager().GetType().GetProperty("Toolbar", Any).GetValue(GuiManager());
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            PopupControlContainerTool print = (PopupControlContainerTool)manager.Tools["FilePrint"];
            typeof(UltraToolbarsManager).GetMethod("OnBeforeToolDropdown", Any).Invoke(manager, new object[] { print });
            Assert.False(print.Control.Controls.Find("ckbShowAllPages", true)[0].Enabled);
        }

        // J34: the print preview of a layer table without a printer says so (the table's document had no pages, and the
        // preview's page box ended in an unexpected error)
        [Fact]
        public void PrintPreviewOfALayerTableWithoutAPrinter_SaysSo()
        {
            _started.NewProject();
            SymeLor.GeoMarketing.Api.Project project = _started.App.Project;
            SymeLor.GeoMarketing.Api.Layer layer = project.NewLayer("Printed", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            project.LoadResource(layer);
            layer.AddGeoObject(new[] { new Point(8500000, 50000000) });
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Assert.Equal(1, ModalDialogs.Close("MessageBoxForm", () => Tool("FilePrintPreview")));
        }

        // J34: printing the ticked layouts without a printer says so, as the print popup's Print does (it ended in the
        // print-failure error)
        [Fact]
        public void PrintMultipleLayoutsWithoutAPrinter_SaysSo()
        {
            _started.NewProject();
            string said = null;
            ModalDialogs.Answer(() => Tool("FilePrintMultipleLayouts"), new System.Collections.Generic.Dictionary<string, Action<Form>>
            {
                { "frmPrintSelected", f => { ((Infragistics.Win.UltraWinEditors.UltraCheckEditor)f.Controls.Find("ultraCheckEditor1", true)[0]).Checked = true; ((Button)f.Controls.Find("btnOK", true)[0]).PerformClick(); } },
                { "MessageBoxForm", f => { said = (string)f.GetType().GetField("msgbox_text", Any).GetValue(f); f.Close(); } },
            });
            object strings = GuiManager().GetType().GetProperty("StringTable", Any).GetValue(null);
            Assert.Equal(strings.GetType().GetMethod("Get").Invoke(strings, new object[] { "Msg_NoPrinter", new object[0] }), said);
        }

        // J36: without a mail client the page is written and the user is told the map was not sent (it ended in the
        // unexpected-error dialog: mapi32 not found)
        [Fact]
        public void SendMapAsMail_WritesThePageAt150Dpi_AndWithoutAMailClientSaysItWasNotSent()
        {
            _started.NewProject();
            string png = Path.Combine(Path.GetTempPath(), "map.png");
            File.Delete(png);
            string said = null;
            ModalDialogs.Answer(() => Tool("FileSendMapAsMail"), new System.Collections.Generic.Dictionary<string, Action<Form>>
            {
                { "MessageBoxForm", f => { said = (string)f.GetType().GetField("msgbox_text", Any).GetValue(f); f.Close(); } },
            });
            object strings = GuiManager().GetType().GetProperty("StringTable", Any).GetValue(null);
            Assert.Equal(strings.GetType().GetMethod("Get").Invoke(strings, new object[] { "MapNotSent", new object[0] }), said);
            using (Bitmap bitmap = new Bitmap(png))
                Assert.Equal(new Size(1240, 1753), bitmap.Size);     // A4 at 150 dpi
        }

        [Fact]
        public void ViewFullScreen_ShowsTheMapWindow_AndClosingItReturns()
        {
            _started.NewProject();
            Form main = GuiComponentAccessor.Instance.MdiParent;
            SymeLor.GeoMarketing.Api.Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            _started.App.Project.LoadResource(shops);
            GuiComponentAccessor.Instance.ActivatedMap.InsertSorted(shops);
            Assert.Equal(0, ModalDialogs.Close("frmUnexpectedException", () => Tool("ViewFullScreen")));
            Form full = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmFullScreen");
            Assert.Equal(Screen.FromControl(main).Bounds, full.Bounds);
            // the fit menu on the full-screen toolbar (a copy of the main toolbar's tools, their tags
            // with them) reaches the tool dispatch
            ToolStripDropDownItem fit = full.Controls.Find("FullScreenToolbarContainerControl", true)[0].Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<ToolStrip>())
                .SelectMany(ts => ts.Items.OfType<ToolStripDropDownItem>()).Single(i => i.Tag.ToString() == "MapSectionFit");
            fit.ShowDropDown();
            fit.DropDownItems.Cast<ToolStripItem>().Single(i => i.Tag.ToString() == "MapSectionFitAll").PerformClick();
            full.Close();
            Application.DoEvents();
            Assert.True(main.Visible);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.GetType().Name == "frmFullScreen");
            // the layer list shows the map's layer again
            Assert.Single(((Infragistics.Win.UltraWinTree.UltraTree)main.Controls.Find("treeLayers", true)[0]).Nodes.Cast<object>());
        }

        [Fact]
        public void ClosingTheProjectInFullScreen_EndsFullScreen()
        {
            _started.NewProject();
            Tool("ViewFullScreen");
            Assert.Equal(0, ModalDialogs.Close("frmUnexpectedException", () => Assert.True(_started.App.CloseProject())));
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.GetType().Name == "frmFullScreen");
            Assert.True(GuiComponentAccessor.Instance.MdiParent.Visible);
        }

        // J39/J68: the View tab ticks Full Screen only while full screen shows (its state button kept the tick of the click
        // that opened full screen: back in the main window the tab showed it ticked, and the next click unticked it as
        // full screen opened)
        [Fact]
        public void ViewTab_AfterFullScreen_DoesNotTickFullScreen()
        {
            _started.NewProject();
            object toolbar = GuiManager().GetType().GetProperty("Toolbar", Any).GetValue(GuiManager());
            UltraToolbarsManager manager = (UltraToolbarsManager)toolbar.GetType().GetProperty("UltraToolbarsManager", Any).GetValue(toolbar);
            StateButtonTool fullScreen = (StateButtonTool)manager.Tools["ViewFullScreen"];
            typeof(ToolBase).GetMethod("PerformClick", Any).Invoke(fullScreen, null);
            Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmFullScreen").Close();
            Application.DoEvents();
            ToolStripMenuItem view = GuiComponentAccessor.Instance.MdiParent.Controls.Find("RibbonMenuStrip", true).OfType<MenuStrip>().Single()
                .Items.OfType<ToolStripMenuItem>().Single(i => i.Tag is RibbonTab && ((RibbonTab)i.Tag).Key == "View");
            view.ShowDropDown();
            view.HideDropDown();
            Assert.False(fullScreen.Checked);
        }

        // J39 the full-screen toolbar, opened with the system buttons' left box, ends where the buttons begin: they lay
        // over the overflow button at its end, so the tools that did not fit could not be reached
        [Fact]
        public void FullScreenToolbar_EndsBesideTheSystemButtons()
        {
            _started.NewProject();
            Tool("ViewFullScreen");
            Form full = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmFullScreen");
            try
            {
                Control toolbar = full.Controls.Find("FullScreenToolbarContainerControl", true)[0];
                Control buttons = full.Controls.Find("FullScreenSystemButtonsControl", true)[0];
                ((Button)buttons.Controls.Find("btnExpandCollapse", true)[0]).PerformClick();
                Assert.True(toolbar.Right <= buttons.Left, "toolbar " + toolbar.Bounds + ", buttons " + buttons.Bounds);
                typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.FullScreenManager", true).GetMethod("ArrangeControls").Invoke(null, null);
                Assert.True(toolbar.Right <= buttons.Left, "toolbar " + toolbar.Bounds + ", buttons " + buttons.Bounds);
            }
            finally { full.Close(); }
        }

        // J39: the map chosen in the full-screen toolbar's map list is shown (the toolbar, a copy of the main toolbar, had
        // no contextual tab groups, so the tool update after the switch threw KeyNotFoundException: DesignContextualTabGroup)
        [Fact]
        public void FullScreenMapList_ShowsTheMapChosen()
        {
            _started.NewProject();
            SymeLor.GeoMarketing.Api.Layout second = _started.App.Project.NewLayout("Second", null, new Size(21000, 29700));
            _started.App.Project.LoadResource(second);
            second.GetFirstPage().AddMap(new SymeLor.GeoMarketing.Shared.RECTANGLE(500, 29000, 20000, 500), new string[0]);
            Tool("ViewFullScreen");
            Form full = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmFullScreen");
            try
            {
                Control toolbar = full.Controls.Find("FullScreenToolbarContainerControl", true)[0];
                ComboBoxTool maps = (ComboBoxTool)((UltraToolbarsManager)toolbar.GetType().GetField("ultraToolbarsManager1", Any).GetValue(toolbar)).Tools["MapSelectionToolKey"];
                maps.SelectedIndex = Enumerable.Range(0, maps.ValueList.ValueListItems.Count).Single(i => maps.ValueList.ValueListItems[i].DisplayText == "Second");
                object shown = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.FullScreenManager", true).GetProperty("ActiveMap").GetValue(null);
                Assert.Equal("Second", ((SymeLor.GeoMarketing.Api.Map)shown).Layout.Name);
            }
            finally { full.Close(); }
        }

        /// <summary>Starts a new slideshow of the first layout from the Slideshows dialog, as a user does, and hands on its player.</summary>
        void Slideshow(Action<Form> withPlayer, Action prepare = null)
        {
            _started.NewProject();
            if (prepare != null)
                prepare();
            using (Form dialog = (Form)Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmSlideshow", true), Any, null, new[] { GuiManager() }, null))
            {
                dialog.Show();
                Func<string, Control> field = name => (Control)dialog.GetType().GetField(name, Any).GetValue(dialog);
                ((Button)field("btnNewSlideshow")).PerformClick();
                ((Infragistics.Win.UltraWinTree.UltraTree)field("utLayouts")).Nodes[0].Selected = true;
                ((Button)field("btnLayoutAdd")).PerformClick();
                ((Button)field("btnStart")).PerformClick();
                withPlayer(Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmSilverScreen"));
            }
        }

        [Fact]
        public void SlideshowPlayer_CoversTheScreen()
        {
            Slideshow(player =>
            {
                Assert.Equal(Screen.FromControl(player).Bounds, player.Bounds);
                player.Close();
            });
        }

        // J39: the slide of a layout whose window shows only its map is its page, as when the window shows the page (the page
        // drew just that map in the window's extent)
        [Fact]
        public void SlideshowSlide_OfALayoutWhoseWindowShowsOnlyItsMap_IsItsPage()
        {
            Bitmap[] slides = new Bitmap[2];
            for (int i = 0; i < 2; i++)
                Slideshow(player => { slides[i] = new Bitmap(player.BackgroundImage); player.Close(); }, () =>
                {
                    SymeLor.GeoMarketing.Api.Layer shops = _started.App.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
                    _started.App.Project.LoadResource(shops);
                    shops.AddGeoObject(new[] { new Point(8500000, 50000000) });
                    shops.AddGeoObject(new[] { new Point(8700000, 50200000) });
                    SymeLor.GeoMarketing.Api.Map map = GuiComponentAccessor.Instance.ActivatedMap;
                    map.FitInMapLayers(map.InsertSorted(shops).Key);
                    ((SymeLor.GeoMarketing.RegioControls.LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).MaximizeActiveMap(i == 1);
                });
            int differ = 0;
            for (int x = 0; x < slides[0].Width; x += 4)
                for (int y = 0; y < slides[0].Height; y += 4)
                    if (slides[0].GetPixel(x, y) != slides[1].GetPixel(x, y))
                        differ++;
            Assert.Equal(0, differ);
        }

        [Fact]
        public void SlideshowPlayer_TakesTheKeys_EscapeEndsIt()
        {
            Slideshow(player =>
            {
                // the key goes where Mono's focus is, as a pressed key does
                Func<Control, System.Collections.Generic.IEnumerable<Control>> all = null;
                all = c => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(all));
                Control focused = Application.OpenForms.Cast<Form>().SelectMany(all).First(c => c.Focused);
                PostedInput.Key(focused, Keys.Escape);
                Assert.True(player.IsDisposed);
            });
        }
    }
}
