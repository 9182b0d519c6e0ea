using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J52 info by click: a click on a shop asks the map for the objects at the clicked layout
    /// point (InfoBrowserControl.GetInfo), which must find the shop as drawn.
    /// </summary>
    [Collection("Started program")]
    public class InfoByClickTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public InfoByClickTests(StartedProgram started)
        {
            started.NewProject();
        }

        /// <summary>Four shops on the activated map, fitted into view.</summary>
        static MapLayer Shops(out Map map, out Layer layer, out LayoutDisplayContext ldc)
        {
            map = GuiComponentAccessor.Instance.ActivatedMap;
            Project project = map.Layout.Project;
            layer = project.NewLayer("Shops", LayerType.Point, null);
            project.LoadResource(layer);
            for (int i = 0; i < 4; i++)
                layer.AddGeoObject(new[] { new Point(8000000 + 10000 * i, 50000000) });
            map.Layout.StartTransaction("TA_Map_AddLayer");
            MapLayer shops = map.WorkLayer = map.ElementRoot.InsertLayer(layer, -1);
            map.Layout.CommitTransaction();
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "MapSectionFitAll", new object[0] });
            for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(20); }
            ldc = ((LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).DisplayContext;
            return shops;
        }

        // the ribbon's info radius tool names the radius setting, in the display unit, once it changes
        [Fact]
        public void InfoRadiusSetting_IsShownInTheRadiusToolsCaption()
        {
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            Settings settings = GuiComponentAccessor.Instance.RegioApplication.Settings;
            float radius = settings.InfoToolRadius;
            settings.InfoToolRadius = 2500;
            try
            {
                object toolbar = gui.GetType().GetField("_Toolbar", Any).GetValue(gui);
                Infragistics.Win.UltraWinToolbars.UltraToolbarsManager tools = (Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)toolbar.GetType().GetField("_ToolbarsMngr", Any).GetValue(toolbar);
                Assert.Contains(" 2.50 ", tools.Tools["MapInfosInsideRadius"].SharedProps.Caption);
            }
            finally
            {
                settings.InfoToolRadius = radius;
            }
        }

        // J52: the info browser's own buffer tool names the buffer width once it changes (the
        // info tools' settings dialog), as the radius tool names the radius
        [Fact]
        public void InfoBufferSetting_IsShownInTheInfoBrowsersBufferToolsCaption()
        {
            Settings settings = GuiComponentAccessor.Instance.RegioApplication.Settings;
            float buffer = settings.InfoToolBufferWidth;
            settings.InfoToolBufferWidth = 800;
            try
            {
                object browser = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("InfoBrowser", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
                Infragistics.Win.UltraWinToolbars.UltraToolbarsManager tools = (Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)browser.GetType().GetField("ultraToolbarsManager1", Any).GetValue(browser);
                Assert.Contains(" 0.80 ", tools.Tools["InfosInsideBuffer"].SharedProps.Caption);
            }
            finally
            {
                settings.InfoToolBufferWidth = buffer;
            }
        }

        [Fact]
        public void ObjectsAtLayoutPoint_OnAShop_FindThatShopOnly()
        {
            Map map; Layer layer; LayoutDisplayContext ldc;
            MapLayer shops = Shops(out map, out layer, out ldc);

            int[][] keys = map.GetObjectKeysAtLayoutPoint(map.GeoToLayout(new Point(8020000, 50000000)), ldc, false, new[] { shops });

            Assert.Equal(new[] { layer.GetObjectKey(2) }, keys.Single(k => k.Length > 0));
        }

        /// <summary>
        /// J25/J52 quick info: the pointer resting on a shop asks the map layer for the object at that
        /// layout point (LayoutControl.CreateQuickInfoTooltipText), which reads the object's index
        /// colour under the pointer; on the symbol's rim it must find the shop or nothing.
        /// </summary>
        [Fact]
        public void ObjectKeyAt_EveryPixelAcrossAShop_IsThatShopOrNone()
        {
            Map map; Layer layer; LayoutDisplayContext ldc;
            MapLayer shops = Shops(out map, out layer, out ldc);
            Point center = ldc.ToPixel(map.GeoToLayout(new Point(8020000, 50000000)));

            int found = 0;
            for (int x = center.X - 15; x <= center.X + 15; x++)
            {
                int key = shops.GetObjectKeyAt(ldc.ToLayout(new Point(x, center.Y)), ldc, false);
                Assert.Contains(key, new[] { -1, layer.GetObjectKey(2) });
                found += key == -1 ? 0 : 1;
            }
            Assert.InRange(found, 3, 30);
        }

        /// <summary>
        /// J52 info inside a radius: with 1.5 km in the distance window (kept as 1500 m) a click at
        /// km 3 of a road with shops at km 1, 2 and 4 lists the shops at km 2 and 4, not the one at km 1.
        /// </summary>
        [Fact]
        public void InfoInsideRadius_ListsTheShopsWithinTheRadiusTheWindowShows()
        {
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            Project project = map.Layout.Project;
            Layer layer = project.NewLayer("Road shops", LayerType.Point, null);
            project.LoadResource(layer);
            foreach (int km in new[] { 1, 2, 4 })
                layer.AddGeoObject(new[] { new Point(8000000, 50000000 + 8993 * km) });
            map.Layout.StartTransaction("TA_Map_AddLayer");
            MapLayer shops = map.WorkLayer = map.ElementRoot.InsertLayer(layer, -1);
            map.Layout.CommitTransaction();
            map.UpdateView(new Point(8000000, 50000000 + 8993 * 2), 50000);
            for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(20); }
            InfoInsideRadius(map, shops, 1500, new Point(8000000, 50000000 + 8993 * 3), (browser, listed) =>
            {
                Assert.Equal(new[] { layer.GetObjectKey(1), layer.GetObjectKey(2) }, ((int[])listed.GetType().GetProperty("ObjectKeys").GetValue(listed)).OrderBy(k => k));
                // the pane shows the tree and the list side by side, each filling its side
                for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(20); }
                SplitContainer split = (SplitContainer)browser.GetType().GetField("splitContainer1", Any).GetValue(browser);
                Assert.Equal(200, split.SplitterDistance);
                Assert.Equal(split.Panel1.ClientSize, All(split.Panel1).Single(c => c.Name == "ultraTree1").Size);
                Assert.InRange(listed.Width, split.Panel2.Width - 5, split.Panel2.Width);
            });
        }

        /// <summary>
        /// J52: the info browser's Copy of a chosen row puts that object's values on the clipboard. The
        /// browser hands the layer object keys, which after a deleted shop are not its indices.
        /// </summary>
        [Fact]
        public void InfoBrowserCopy_OfTheChosenRow_CopiesThatShopsValues()
        {
            Map map; Layer layer; LayoutDisplayContext ldc;
            MapLayer shops = Shops(out map, out layer, out ldc);
            layer.BeginSetValues(null);
            for (int i = 0; i < 4; i++)
                layer.SetValue(i, 0, "S" + (i + 1));
            layer.EndSetValues();
            layer.DeleteObjects(0);
            InfoInsideRadius(map, shops, 300, new Point(8010000, 50000000), (browser, listed) =>
            {
                // info around the second shop, its row chosen, the browser's Copy
                object viewer = listed.GetType().GetField("_LayerObjectBrowserControl", Any).GetValue(listed);
                viewer.GetType().GetMethod("SelectLayerObject", Any).Invoke(viewer, new object[] { 0, true });
                listed.GetType().GetMethod("Copy").Invoke(listed, null);

                Assert.Equal("S2", Clipboard.GetText().Split(new[] { "\r\n" }, StringSplitOptions.None)[1].Split('\t')[0]);
            });
        }

        /// <summary>
        /// J52 info by condition run twice, replacing the selection: Pop > 60, then Pop >= 500 lists
        /// and selects only the shops with Pop >= 500, not those the first run found.
        /// </summary>
        [Fact]
        public void InfosByCondition_RunAgainNarrower_ShowsAndSelectsOnlyItsObjects()
        {
            Map map; Layer layer; LayoutDisplayContext ldc;
            Shops(out map, out layer, out ldc);
            Column pop = layer.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            layer.BeginSetValues(null);
            int[] pops = { 20, 70, 600, 1000 };
            for (int i = 0; i < 4; i++)
                layer.SetValue(i, pop.Index, pops[i]);
            layer.EndSetValues();
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            object browser = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("InfoBrowser", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            try
            {
                // the advanced text typed, Show in the info browser ticked, OK
                foreach (string condition in new[] { " > 60", " >= 500" })
                    ModalDialogs.Answer(() => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "MapInfosByCondition", new object[0] }),
                        new System.Collections.Generic.Dictionary<string, Action<Form>> { { "frmSelection", f =>
                        {
                            ((CheckBox)All(f).Single(c => c.Name == "ckbAdvanced")).Checked = true;
                            All(f).Single(c => c.Name == "tbSelection").Text = SymeLor.GeoMarketing.Shared.Tools.ColumnIndexToCode(pop.Index) + condition;
                            ((CheckBox)All(f).Single(c => c.Name == "ckbShowInInfoBrowser")).Checked = true;
                            ((Button)All(f).Single(c => c.Name == "btnOK")).PerformClick();
                        } } });
                Control listed = All((Control)browser.GetType().GetField("_layerSelectionsContainerControl", Any).GetValue(browser)).Single(c => c.GetType().Name == "IB_LayerSelectionControl" && c.GetType().GetProperty("Layer").GetValue(c) == layer);
                int[] expected = { layer.GetObjectKey(2), layer.GetObjectKey(3) };
                Assert.Equal(expected, ((int[])listed.GetType().GetProperty("ObjectKeys").GetValue(listed)).OrderBy(k => k));
                Assert.Equal(expected, layer.SelectedKeys.OrderBy(k => k));
            }
            finally
            {
                gui.GetType().GetProperty("IsInfoBrowserVisible").SetValue(gui, false);
            }
        }

        /// <summary>
        /// J52/J26: a stored selection's tab in the info browser keeps its own name when its layer is
        /// renamed; it took the layer's name, so the browser showed two tabs "Rings (4 Objects)".
        /// </summary>
        [Fact]
        public void StoredSelectionTab_KeepsItsNameWhenTheLayerIsRenamed()
        {
            StoredSelection((layer, stored, container, tabs) =>
            {
                layer.Name = "Rings";

                Assert.Equal(new[] { "Rings", stored.Text }, tabs());
            });
        }

        /// <summary>
        /// J52: a stored selection's tab keeps its own name when a row is removed from it (the
        /// browser's Remove); it took the layer's name.
        /// </summary>
        [Fact]
        public void StoredSelectionTab_KeepsItsNameWhenARowIsRemoved()
        {
            StoredSelection((layer, stored, container, tabs) =>
            {
                // the stored selection is the activated one; its first row chosen, Remove
                object listed = container.GetType().GetMethod("GetActivatedLayerSelectionControl", Any).Invoke(container, null);
                object viewer = listed.GetType().GetField("_LayerObjectBrowserControl", Any).GetValue(listed);
                viewer.GetType().GetMethod("SelectLayerObject", Any).Invoke(viewer, new object[] { 0, true });
                container.GetType().GetMethod("RemoveSelectedObjects").Invoke(container, null);

                Assert.Equal(new[] { "Shops", stored.Text }, tabs());
            });
        }

        /// <summary>
        /// J52: a selection just stored (the navigation's Store, its name left as proposed) shows its
        /// number of rows on its tab; the tab was written before the rows were copied: "(0 Objects)".
        /// </summary>
        [Fact]
        public void StoredSelectionTab_JustStored_ShowsItsNumberOfRows()
        {
            StoredSelection((layer, stored, container, tabs) =>
            {
                Infragistics.Win.UltraWinDock.UltraDockManager panes = (Infragistics.Win.UltraWinDock.UltraDockManager)container.GetType().GetField("ultraDockManager1", Any).GetValue(container);
                Assert.Contains(stored.Text + "   (4 ", panes.ControlPanes.Cast<Infragistics.Win.UltraWinDock.DockableControlPane>().Last().Text);
            });
        }

        /// <summary>
        /// J52/J7: a stored selection read back with the project (as Open does) shows its number of
        /// rows on its tab; the tab was written before the rows were set and read "(0 Objects)".
        /// </summary>
        [Fact]
        public void StoredSelectionTab_ReadBackWithTheProject_ShowsItsNumberOfRows()
        {
            StoredSelection((layer, stored, container, tabs) =>
            {
                container.GetType().GetMethod("SaveStoredSelectionsToProject").Invoke(container, null);
                container.GetType().GetMethod("LoadStoredSelectionsFromProject").Invoke(container, null);

                Infragistics.Win.UltraWinDock.UltraDockManager panes = (Infragistics.Win.UltraWinDock.UltraDockManager)container.GetType().GetField("ultraDockManager1", Any).GetValue(container);
                Assert.Contains(stored.Text + "   (4 ", panes.ControlPanes.Cast<Infragistics.Win.UltraWinDock.DockableControlPane>().Last().Text);
            });
        }

        /// <summary>
        /// J7/J52: File > Save As of a project from a file carries the selections stored since into
        /// the copy, which the program goes on with; they were written at the close, after the copy.
        /// </summary>
        [Fact]
        public void StoredSelection_SaveAsOfAProjectFromAFile_IsInTheCopy()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sel-" + Guid.NewGuid().ToString("N")), copy = System.IO.Path.Combine(dir, "copy.symelor");
            System.IO.Directory.CreateDirectory(dir);
            StoredSelection((layer, stored, container, tabs) =>
            {
                Assert.True(layer.Project.SaveAs(System.IO.Path.Combine(dir, "first.symelor")));
                object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
                bool answered = false;
                ModalDialogs.Answer(() => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "FileSaveAs", new object[0] }),
                    new System.Collections.Generic.Dictionary<string, Action<Form>> { { "DialogForm", f => { while (!(answered = ModalDialogs.Choose((FileDialog)f.GetType().GetField("owner", Any).GetValue(f), copy))) Application.DoEvents(); } } });

                Assert.True(answered);
                Assert.Equal(copy, GuiComponentAccessor.Instance.RegioApplication.Project.FileName);
                Assert.Contains(stored.Text, tabs());
            });
        }

        /// <summary>
        /// J52: the active selection pressed (not clicked before) while a stored one is selected and
        /// dragged onto the stored selections' root is stored as a copy; the pointer moving over the
        /// tree while the drag passes a row that takes no drop threw in the tree view (the window went).
        /// </summary>
        [Fact]
        public void StoredSelection_ActivePressedAndDraggedOntoTheStoredRoot_IsStoredAsACopy()
        {
            StoredSelection((layer, stored, container, tabs) =>
            {
                Infragistics.Win.UltraWinTree.UltraTree tree = stored.Control;
                object navigation;
                Action<string, Point> drag = BrowserDrag(tree, out navigation);

                // Shops pressed; the drag passes its own row, the pointer moves on to the root, the drop there
                typeof(Control).GetMethod("OnMouseDown", Any).Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, At(tree.Nodes[0].Nodes[0]).X, At(tree.Nodes[0].Nodes[0]).Y, 0) });
                drag("Handle_ultraTree1_DragOver", At(tree.Nodes[0].Nodes[0]));
                typeof(Control).GetMethod("OnMouseMove", Any).Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.None, 0, At(tree.Nodes[1]).X, At(tree.Nodes[1]).Y, 0) });
                drag("Handle_ultraTree1_DragOver", At(tree.Nodes[1]));
                drag("Handle_ultraTree1_DragDrop", At(tree.Nodes[1]));

                Assert.Equal(2, tree.Nodes[1].Nodes.Count);
                Infragistics.Win.UltraWinDock.UltraDockManager panes = (Infragistics.Win.UltraWinDock.UltraDockManager)container.GetType().GetField("ultraDockManager1", Any).GetValue(container);
                Assert.Contains(tree.Nodes[1].Nodes[1].Text + "   (4 ", panes.ControlPanes.Cast<Infragistics.Win.UltraWinDock.DockableControlPane>().Last().Text);
            });
        }

        // The info browser's navigation control, and a call of its drag handler (DragOver, DragDrop) with its active selection at a point of its tree
        static Action<string, Point> BrowserDrag(Infragistics.Win.UltraWinTree.UltraTree tree, out object navigation)
        {
            object browser = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("InfoBrowser", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            object nav = navigation = browser.GetType().GetField("_navigationControl", Any).GetValue(browser);
            return (handler, p) => nav.GetType().GetMethod(handler, Any).Invoke(nav, new object[] { tree,
                new DragEventArgs(new DataObject(nav.GetType().GetProperty("ActivatedSelection").GetValue(nav)), 0, tree.PointToScreen(p).X, tree.PointToScreen(p).Y, DragDropEffects.Copy, DragDropEffects.None) });
        }

        static Point At(Infragistics.Win.UltraWinTree.UltraTreeNode n) { return new Point(n.Bounds.Left + 10, n.Bounds.Top + n.Bounds.Height / 2); }

        /// <summary>
        /// J52: the active selections' root (which the browser does not select) pressed while the active
        /// selection is selected, and the pointer moved on to the stored selections' root: the tree view kept
        /// its own press pending, the drag began, passed the pressed row (which takes no drop) and the next
        /// move threw (the window went), with either button. The drag stands in for Mono's drag loop, as the test above.
        /// </summary>
        [Theory]
        [InlineData(MouseButtons.Left)]
        [InlineData(MouseButtons.Right)]
        public void StoredSelection_RootPressedAndDraggedOntoTheStoredRoot_DragsNothing(MouseButtons button)
        {
            StoredSelection((layer, stored, container, tabs) =>
            {
                Infragistics.Win.UltraWinTree.UltraTree tree = stored.Control;
                object navigation;
                Action<string, Point> drag = BrowserDrag(tree, out navigation);
                Action<MouseButtons, Point> move = (held, p) => typeof(Control).GetMethod("OnMouseMove", Any).Invoke(tree, new object[] { new MouseEventArgs(held, 0, p.X, p.Y, 0) });
                EventHandler start = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), navigation, navigation.GetType().GetMethod("Handle_ultraTree1_SelectionDragStart", Any));
                EventHandler loop = (s, e) => { drag("Handle_ultraTree1_DragOver", At(tree.Nodes[0])); move(MouseButtons.None, At(tree.Nodes[1])); drag("Handle_ultraTree1_DragOver", At(tree.Nodes[1])); drag("Handle_ultraTree1_DragDrop", At(tree.Nodes[1])); };
                tree.Nodes[0].Nodes[0].Selected = true;
                tree.SelectionDragStart -= start;
                tree.SelectionDragStart += loop;
                try
                {
                    typeof(Control).GetMethod("OnMouseDown", Any).Invoke(tree, new object[] { new MouseEventArgs(button, 1, At(tree.Nodes[0]).X, At(tree.Nodes[0]).Y, 0) });
                    move(button, At(tree.Nodes[1]));
                }
                finally
                {
                    tree.SelectionDragStart -= loop;
                    tree.SelectionDragStart += start;
                }

                Assert.Single(tree.Nodes[1].Nodes);
                Assert.True(tree.Nodes[0].Nodes[0].Selected);
            });
        }

        // Every shop shown in the info browser (info by condition) and its selection stored (the
        // navigation's Store, its name left as proposed); check gets the layer, the stored
        // selection's node, the browser's selections container and the names its tabs show.
        static void StoredSelection(Action<Layer, Infragistics.Win.UltraWinTree.UltraTreeNode, object, Func<string[]>> check)
        {
            Map map; Layer layer; LayoutDisplayContext ldc;
            Shops(out map, out layer, out ldc);
            Column pop = layer.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            layer.BeginSetValues(null);
            for (int i = 0; i < 4; i++)
                layer.SetValue(i, pop.Index, 100 * i);
            layer.EndSetValues();
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            object browser = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("InfoBrowser", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            try
            {
                ModalDialogs.Answer(() => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "MapInfosByCondition", new object[0] }),
                    new System.Collections.Generic.Dictionary<string, Action<Form>> { { "frmSelection", f =>
                    {
                        ((CheckBox)All(f).Single(c => c.Name == "ckbAdvanced")).Checked = true;
                        All(f).Single(c => c.Name == "tbSelection").Text = SymeLor.GeoMarketing.Shared.Tools.ColumnIndexToCode(pop.Index) + " >= 0";
                        ((CheckBox)All(f).Single(c => c.Name == "ckbShowInInfoBrowser")).Checked = true;
                        ((Button)All(f).Single(c => c.Name == "btnOK")).PerformClick();
                    } } });
                object navigation = browser.GetType().GetField("_navigationControl", Any).GetValue(browser);
                Infragistics.Win.UltraWinTree.UltraTree tree = (Infragistics.Win.UltraWinTree.UltraTree)navigation.GetType().GetField("ultraTree1", Any).GetValue(navigation);
                Infragistics.Win.UltraWinTree.UltraTreeNode active = tree.Nodes[0].Nodes[0];
                active.Selected = true;
                navigation.GetType().GetField("_ContextMenuNode", Any).SetValue(navigation, active);
                navigation.GetType().GetMethod("ctxStore", Any).Invoke(navigation, null);
                Infragistics.Win.UltraWinTree.UltraTreeNode stored = tree.Nodes[1].Nodes[0];
                stored.EndEdit(true);
                object container = browser.GetType().GetField("_layerSelectionsContainerControl", Any).GetValue(browser);
                Infragistics.Win.UltraWinDock.UltraDockManager panes = (Infragistics.Win.UltraWinDock.UltraDockManager)container.GetType().GetField("ultraDockManager1", Any).GetValue(container);
                check(layer, stored, container, () => panes.ControlPanes.Cast<Infragistics.Win.UltraWinDock.DockableControlPane>().Select(pane => pane.Text.Split(new[] { "   (" }, StringSplitOptions.None)[0]).ToArray());
            }
            finally
            {
                gui.GetType().GetProperty("IsInfoBrowserVisible").SetValue(gui, false);
            }
        }

        // the layer chosen in the layer list (the info browser asks the chosen layers), Info Inside
        // Radius clicked at the point with the radius in meters; check gets the browser and the
        // layer's listing in it; then the radius is set back and the browser closed
        static void InfoInsideRadius(Map map, MapLayer shops, float meters, Point at, Action<object, Control> check)
        {
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            Action<string> tool = key => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { key, new object[0] });
            Form main = GuiComponentAccessor.Instance.MdiParent;
            object layers = main.GetType().GetProperty("MapControl", Any).GetValue(main);
            layers.GetType().GetProperty("SelectedMapElements").SetValue(layers, new System.Collections.ObjectModel.Collection<MapElement> { shops });
            object browser = main.GetType().GetProperty("InfoBrowser", Any).GetValue(main);
            float radius = GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolRadius;
            GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolRadius = meters;
            try
            {
                tool("MapInfosInsideRadius");
                LayoutControl lc = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
                Point pixel = lc.DisplayContext.ToPixel(map.GeoToLayout(at));
                foreach (string handler in new[] { "Handle_pictLayout_MouseDown", "Handle_pictLayout_MouseUp" })
                    typeof(LayoutControl).GetMethod(handler, Any).Invoke(lc, new object[] { lc.DisplayControl, new MouseEventArgs(MouseButtons.Left, 1, pixel.X, pixel.Y, 0) });
                check(browser, All((Control)browser.GetType().GetField("_layerSelectionsContainerControl", Any).GetValue(browser)).Single(c => c.GetType().Name == "IB_LayerSelectionControl" && c.GetType().GetProperty("Layer").GetValue(c) == shops.Layer));
            }
            finally
            {
                GuiComponentAccessor.Instance.RegioApplication.Settings.InfoToolRadius = radius;
                tool("MapInfosByClick");    // closes the distance window
                browser.GetType().GetProperty("ClickType").SetValue(browser, InfoBrowserClickType.None);
                gui.GetType().GetProperty("IsInfoBrowserVisible").SetValue(gui, false);
            }
        }

        static System.Collections.Generic.IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }
    }
}
