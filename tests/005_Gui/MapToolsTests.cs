using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Gui;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The map tools of the ribbon as the tool dispatch runs them on the active map: new layers
    /// (J26), hiding, showing and selecting objects (J21), bookmarks (J22), the map projection
    /// (J23), the map grid (J24) and drawn areas (J50).
    /// </summary>
    [Collection("Started program")]
    public class MapToolsTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public MapToolsTests(StartedProgram started)
        {
            _started = started;
        }

        static void Tool(string key)
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { key, new object[0] });
        }

        // A new project whose map shows a work layer of three squares.
        MapLayer Squares()
        {
            _started.NewProject();
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Squares", LayerType.Polygon, null);
            project.LoadResource(layer);
            for (int i = 0; i < 3; i++)
            {
                int x = 8000000 + 200000 * i;
                layer.AddGeoObject(new[] { new Point(x, 50000000), new Point(x + 200000, 50000000), new Point(x + 200000, 50200000), new Point(x, 50200000), new Point(x, 50000000) });
            }
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            return map.WorkLayer = map.InsertSorted(layer);
        }

        // J26: the ribbon's new area layer tool adds an empty area layer to the map.
        [Fact]
        public void InsertAreaLayer_AddsAnEmptyAreaLayerToTheMap()
        {
            Map map = Squares().Map;
            Tool("InsertAreaLayer");
            MapLayer added = map.MapLayers.Cast<MapLayer>().Single(ml => ml.Layer.Name != "Squares");
            Assert.Equal(LayerType.Polygon, added.Layer.Type);
            Assert.Equal(0, added.Layer.ObjectCount);
        }

        // Each new layer becomes the work layer, also when the layer list is rebuilt around a
        // selected layer (removing its node selects no other layer).
        [Fact]
        public void InsertObjectLayer_AfterANewAreaLayer_MakesTheObjectLayerTheWorkLayer()
        {
            Map map = Squares().Map;
            Tool("InsertAreaLayer");
            Tool("InsertObjectLayer");
            Assert.Equal(LayerType.Object, map.WorkLayer.Layer.Type);
        }

        // J21: the two selected objects are hidden, and shown again once selected.
        [Fact]
        public void HideObjects_HidesTheSelectedOnes_ShowObjectsShowsThemAgain()
        {
            MapLayer squares = Squares();
            Layer layer = squares.Layer;
            layer.SelectObject(0, true);
            layer.SelectObject(2, true);
            Tool("MapHideObjects");
            Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(i => squares.IsObjectVisible(layer.GetObjectKey(i))));
            layer.SelectObject(0, true);
            Tool("MapShowObjects");
            Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(i => squares.IsObjectVisible(layer.GetObjectKey(i))));
        }

        // J21: Undo after the filter was switched off switches it on again, the squares it leaves
        // out hidden (the switch was no undo step: the filter stayed off, the squares hidden).
        [Fact]
        public void FilterOnOff_Undone_TurnsTheFilterOnAgain()
        {
            MapLayer squares = Squares();
            Layer layer = squares.Layer;
            for (int i = 0; i < 3; i++)
                layer.SetValue(i, layer.IdColumn.Index, "S" + i);
            squares.Map.Layout.StartTransaction("TA_SetObjectFilter");
            squares.ObjectFilter = "A = \"S1\"";
            squares.ObjectFilterActive = true;
            squares.Map.Layout.CommitTransaction();
            Tool("MapFilterOnOff");
            Tool("EditUndo");
            Assert.True(squares.ObjectFilterActive);
            Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(i => squares.IsObjectVisible(layer.GetObjectKey(i))));
        }

        // J26, J68: Undo of a layer hidden in the layer list checks its entry again, as the layer is
        // drawn again (the entry stayed unchecked).
        [Fact]
        public void LayerListCheck_FollowsTheUndoOfTheHiddenLayer()
        {
            MapLayer squares = Squares();
            object mapControl = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            Infragistics.Win.UltraWinTree.UltraTree tree = (Infragistics.Win.UltraWinTree.UltraTree)mapControl.GetType().GetField("treeLayers", Any).GetValue(mapControl);
            tree.Nodes[0].CheckedState = CheckState.Unchecked;
            Assert.False(squares.IsVisible);
            Tool("EditUndo");
            Assert.True(squares.IsVisible);
            Assert.Equal(CheckState.Checked, tree.Nodes[0].CheckedState);
        }

        static int Opaque(Map map)
        {
            int count = 0;
            using (Bitmap image = map.Layout.GetFirstPage().DrawElementsToBitmap(new[] { map.Key }, 60, 400))
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                        if (image.GetPixel(x, y).A != 0)
                            count++;
            return count;
        }

        // Draws a polygon on the active map as the pointer does: the press at the first corner
        // starts the tool, a click at each further corner adds it, a click at the first closes it.
        static void DrawPolygon(Map map, params Point[] corners)
        {
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Point[] pixels = corners.Select(c => lc.DisplayContext.ToPixel(map.GeoToLayout(c))).ToArray();
            foreach (Point p in pixels.Skip(1).Concat(new[] { pixels[0] }))
            {
                PostedInput.Post(lc.DisplayControl, SymeLor.GeoMarketing.Shared.Win.WM_MOUSEMOVE, p);
                PostedInput.Post(lc.DisplayControl, SymeLor.GeoMarketing.Shared.Win.WM_LBUTTONDOWN, p);
            }
            Click(lc, pixels[0]);
        }

        static void Click(SymeLor.GeoMarketing.RegioControls.LayoutControl lc, Point pixel)
        {
            foreach (string handler in new[] { "Handle_pictLayout_MouseDown", "Handle_pictLayout_MouseUp" })
                lc.GetType().GetMethod(handler, Any).Invoke(lc, new object[] { lc.DisplayControl, new MouseEventArgs(MouseButtons.Left, 1, pixel.X, pixel.Y, 0) });
        }

        // J53: the ribbon's rearrange tool lets the pointer drag an area onto another owner on
        // the map: pressed on square 0 (owner A), let go over square 2 (owner C), it goes to C.
        [Fact]
        public void RearrangeObjects_DraggingASquareOntoAnotherOwner_AssignsItThere()
        {
            MapLayer squares = Squares();
            Map map = squares.Map;
            Layer layer = squares.Layer;
            Column rep = layer.InsertColumn("Rep", LayerColumnType.String, -1);
            for (int i = 0; i < 3; i++)
                layer.SetValue(i, rep.Index, "ABC".Substring(i, 1));
            Layer owners = layer.CreateTerritoryFromColumn(null, rep.Index + 1);
            map.InsertSorted(owners);
            map.WorkLayer = map.MapLayers[map.FindFirstLayer(layer.Key)];

            Tool("MapRearrangeObjects");

            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Point from = lc.DisplayContext.ToPixel(map.GeoToLayout(new Point(8100000, 50100000)));
            Point to = lc.DisplayContext.ToPixel(map.GeoToLayout(new Point(8500000, 50100000)));
            PostedInput.Post(lc.DisplayControl, SymeLor.GeoMarketing.Shared.Win.WM_MOUSEMOVE, to);
            PostedInput.Post(lc.DisplayControl, SymeLor.GeoMarketing.Shared.Win.WM_LBUTTONUP, to);
            lc.GetType().GetMethod("Handle_pictLayout_MouseDown", Any).Invoke(lc, new object[] { lc.DisplayControl, new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0) });

            Assert.Equal("C", layer.GetFormattedValue(0, layer.OwnerColumn.Index));
            // A, left without members, is gone
            Assert.Equal(new[] { "B:1", "C:2" }, Enumerable.Range(0, owners.ObjectCount)
                .Select(o => owners.GetFormattedValue(o, owners.IdColumn.Index) + ":" + owners.GetMemberKeys(owners.GetObjectKey(o)).Length).OrderBy(n => n).ToArray());
        }

        // J21: the map's find, back on all layers after one layer's column was chosen, searches
        // every column again: the text in the other column is found.
        [Fact]
        public void EditFind_AllLayersAfterALayersColumn_SearchesEveryColumn()
        {
            Layer layer = Squares().Layer;
            Column name = layer.InsertColumn("Name", LayerColumnType.String, -1);
            Column note = layer.InsertColumn("Note", LayerColumnType.String, -1);
            layer.SetValue(1, note.Index, "North");
            Tool("EditFind");
            Form find = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmSearchInMap");
            try
            {
                ComboBox layers = (ComboBox)find.Controls.Find("cbLayer", true)[0];
                layers.SelectedIndex = 2;
                ((ComboBox)find.Controls.Find("cbColumn", true)[0]).SelectedItem = name.ToString();
                layers.SelectedIndex = 0;
                find.Controls.Find("tbSearch", true)[0].Text = "North";
                ((Button)find.Controls.Find("btnSearch", true)[0]).PerformClick();
                object manager = find.GetType().Assembly.GetType("SymeLor.GeoMarketing.Gui.SearchManager").GetMethod("GetManager", Any).Invoke(null, new object[] { false });
                Assert.Equal(1, manager.GetType().GetField("_LastObjectIndex", Any).GetValue(manager));
            }
            finally
            {
                ((Button)find.Controls.Find("btnClose", true)[0]).PerformClick();
            }
        }

        // J21: the Edit > Select menu's polygon tool selects the square inside the drawn polygon.
        [Fact]
        public void EditSelectByPolygon_APolygonDrawnInTheMiddleSquare_SelectsIt()
        {
            MapLayer squares = Squares();
            squares.Map.UpdateView(new Point(8300000, 50100000), 800000);
            Application.DoEvents();
            Tool("EditSelectByPolygon");
            DrawPolygon(squares.Map, new Point(8250000, 50050000), new Point(8350000, 50050000), new Point(8350000, 50150000), new Point(8250000, 50150000));
            Assert.Equal(new[] { 1 }, squares.Layer.SelectedIndices);
        }

        // J21: with 2.5 km in the window the drive-distance tool opens, a click at km 3 of the
        // town's road selects the shops at km 1, 2 and 4, not the one at km 7.
        [Fact]
        public void SelectByDriveDistance_AClickOnTheRoad_SelectsTheShopsWithinTheDistanceTheWindowShows()
        {
            _started.NewProject();
            float distance = _started.App.Settings.InfoToolDriveDistance;
            GeoLengthUnit unit = _started.App.Settings.DistanceDisplayUnits;
            using (new BackgroundTown(_started))
            {
                Project project = _started.App.Project;
                Layer shops = project.NewLayer("Shops", LayerType.Point, null);
                project.LoadResource(shops);
                foreach (int km in new[] { 1, 2, 4, 7 })
                    shops.AddGeoObject(new[] { BackgroundTown.At(km) });
                Map map = GuiComponentAccessor.Instance.ActivatedMap;
                map.WorkLayer = map.InsertSorted(shops);
                map.UpdateView(BackgroundTown.At(4), 100000);
                Application.DoEvents();
                _started.App.Settings.DistanceDisplayUnits = GeoLengthUnit.Kilometer;
                try
                {
                    Tool("SelectByDriveDistance");
                    Form window = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmDistanceOrTime");
                    window.Controls.OfType<NumericUpDown>().Single().Value = 2.5m;
                    SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
                    Click(lc, lc.DisplayContext.ToPixel(map.GeoToLayout(BackgroundTown.At(3))));
                    Assert.Equal(new[] { 0, 1, 2 }, shops.SelectedIndices.OrderBy(i => i));
                }
                finally
                {
                    Tool("MapSectionPan");    // closes the window
                    _started.App.Settings.InfoToolDriveDistance = distance;
                    _started.App.Settings.DistanceDisplayUnits = unit;
                }
            }
        }

        // J63: the radius window of the info tool stays while the tool is on, also when a layer is
        // chosen in the layer list (that state change closed it; the drive windows stayed).
        [Fact]
        public void InfoInsideRadius_KeepsItsWindow_WhenALayerIsChosenInTheLayerList()
        {
            Squares();
            Tool("MapInfosInsideRadius");
            try
            {
                Form main = GuiComponentAccessor.Instance.MdiParent;
                object layers = main.GetType().GetProperty("MapControl").GetValue(main);
                ((Infragistics.Win.UltraWinTree.UltraTree)layers.GetType().GetProperty("TreeControl").GetValue(layers)).Nodes[0].Selected = true;
                Application.DoEvents();
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.GetType().Name == "frmDistanceOrTime" && f.Visible);
            }
            finally
            {
                Tool("MapSectionPan");    // closes the window
            }
        }

        // J50: a 1 km square drawn with the polygon tool in a new area layer gets its centre as
        // centroid, where its label and the info radius measure from.
        [Fact]
        public void InsertPolygon_ASquareDrawnInAnAreaLayer_GetsItsCentreAsCentroid()
        {
            Map map = Squares().Map;
            Tool("InsertAreaLayer");
            map.UpdateView(new Point(8005000, 50004500), 50000);
            Application.DoEvents();
            Tool("InsertPolygon");
            DrawPolygon(map, new Point(7998000, 50000000), new Point(8012000, 50000000), new Point(8012000, 50009000), new Point(7998000, 50009000));
            Layer areas = map.WorkLayer.Layer;
            Point[] drawn = areas.GetGeoObjectCoordinates(0)[0];
            Point centroid = areas.GetObjectCentroid(0);
            Assert.InRange(centroid.X, (drawn.Min(p => p.X) + drawn.Max(p => p.X)) / 2 - 20, (drawn.Min(p => p.X) + drawn.Max(p => p.X)) / 2 + 20);
            Assert.InRange(centroid.Y, (drawn.Min(p => p.Y) + drawn.Max(p => p.Y)) / 2 - 20, (drawn.Min(p => p.Y) + drawn.Max(p => p.Y)) / 2 + 20);
        }

        // J50: the project explorer's Create Centroid Layer, run twice on one area layer, makes
        // two point layers of three centroids each under names of their own (both were named
        // 'Centroid Layer Squares', listed twice in the explorer).
        [Fact]
        public void CreateCentroidLayer_TwiceOnOneLayer_GivesEachNewLayerANameOfItsOwn()
        {
            Layer squares = Squares().Layer;
            Project project = _started.App.Project;
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            for (int i = 0; i < 2; i++)
                gm.GetType().GetMethod("CreateCentroidLayer", Any).Invoke(gm, new object[] { ((ProjectResource)squares).Key });
            Layer[] made = project.Layers.Cast<Layer>().Where(l => l.Type == LayerType.Point).ToArray();
            Assert.Equal(2, made.Select(l => l.Name).Distinct().Count());
            foreach (Layer l in made)
            {
                project.LoadResource(l);
                Assert.Equal(3, l.ObjectCount);
                project.CloseResource(l);
            }
        }

        // J22: two bookmarks made with the new-bookmark tool are listed in the ribbon's "Go to
        // bookmark" list; choosing the first shows its section, Next the second one's.
        [Fact]
        public void NewBookmark_IsListedToGoTo_AndNextStepsToTheFollowingOne()
        {
            Map map = Squares().Map;
            Form main = GuiComponentAccessor.Instance.MdiParent;
            ComboBoxTool list = (ComboBoxTool)((UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main)).Tools["MapGotoBookmark"];
            Point frankfurt = new Point(8700000, 50100000), berlin = new Point(13400000, 52500000);
            foreach (KeyValuePair<string, Point> place in new Dictionary<string, Point> { { "Frankfurt", frankfurt }, { "Berlin", berlin } })
            {
                map.UpdateView(place.Value, 250000);
                ModalDialogs.Answer(() => Tool("MapNewBookmark"), new Dictionary<string, Action<Form>>
                {
                    { "frmGetBookmarkName", f => { f.Controls.Find("txtName", true)[0].Text = place.Key; ((Button)f.Controls.Find("btnOK", true)[0]).PerformClick(); } }
                });
            }
            Assert.Equal(new[] { "Frankfurt", "Berlin" }, list.ValueList.ValueListItems.Cast<Infragistics.Win.ValueListItem>().Select(i => i.DisplayText));

            list.SelectedIndex = 0;
            Assert.Equal(frankfurt, map.CentralPoint);
            Tool("MapBookmarkNext");
            Assert.Equal(berlin, map.CentralPoint);
        }

        // J62: a search in the GoTo box without a searchable background map tells so in a message
        // (the box's tooltip got the search's marker instead).
        [Fact]
        public void GoToBox_WithoutASearchableBackgroundMap_TellsSo()
        {
            Squares();
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            Assert.Equal(1, ModalDialogs.Close("MessageBoxForm", () => gm.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gm, new object[] { "GoToBox", new object[] { "Hauptstraße 5, Musterstadt" } })));
        }

        // The main window's status bar with its panels (4: the map extent, 5: the map scale).
        static Infragistics.Win.UltraWinStatusBar.UltraStatusBar StatusBar()
        {
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);
            object bar = gm.GetType().GetField("_StatusBar", Any).GetValue(gm);
            return (Infragistics.Win.UltraWinStatusBar.UltraStatusBar)bar.GetType().GetField("_usBar", Any).GetValue(bar);
        }

        // J63, J25: the first fit of an empty map (its first layer) shows in the status bar as Fit All
        // does (it kept the empty map's "1:100000" until the next zoom).
        [Fact]
        public void StatusBarScale_FollowsTheFirstFitOfAnEmptyMap()
        {
            Map map = Squares().Map;
            Assert.Equal("1:" + SymeLor.GeoMarketing.Shared.Tools.NumberToString(map.Scale, 0), StatusBar().Panels[5].Text);
        }

        // J63, J25: Undo of that fit shows the empty map's scale again (the status bar kept the fitted one).
        [Fact]
        public void StatusBarScale_FollowsTheUndoOfTheFirstFit()
        {
            Map map = Squares().Map;
            Tool("EditUndo");
            Assert.Equal(0, map.MapLayers.Count);
            Assert.Equal("1:" + SymeLor.GeoMarketing.Shared.Tools.NumberToString(map.Scale, 0), StatusBar().Panels[5].Text);
        }

        // J63: the status bar's map extent follows a zoom of the active map (it kept the extent the
        // map had when it was activated: 1:100000 and its kilometres after Fit All and the wheel).
        [Fact]
        public void StatusBarExtent_FollowsTheZoomOfTheActiveMap()
        {
            Map map = Squares().Map;
            Tool("MapSectionFitAll");
            map.UpdateView(map.CentralPoint, map.Scale / 4);

            Infragistics.Win.UltraWinStatusBar.UltraStatusBar panels = StatusBar();
            float width, height;
            map.GetExtent(out width, out height);
            Assert.StartsWith(SymeLor.GeoMarketing.Shared.Tools.NumberToString(width, 2) + " x ", panels.Panels[4].Text);
        }

        // J63: the scale panel beside the extent shows the active map's scale and follows the zoom;
        // an empty, disabled scale combo box covered it and hid its text.
        [Fact]
        public void StatusBarScale_ShowsTheScaleOfTheActiveMap()
        {
            Map map = Squares().Map;
            Tool("MapSectionFitAll");
            Infragistics.Win.UltraWinStatusBar.UltraStatusBar panels = StatusBar();
            Func<string> shown = () =>
            {
                using (Bitmap picture = new Bitmap(panels.Width, panels.Height))
                {
                    panels.DrawToBitmap(picture, panels.ClientRectangle);
                    Rectangle scale = panels.Panels[5].Control.Bounds;
                    return string.Concat(Enumerable.Range(scale.Left, scale.Width).SelectMany(x => Enumerable.Range(scale.Top, scale.Height).Select(y => picture.GetPixel(x, y).ToArgb().ToString("x"))));
                }
            };
            string fitted = shown();
            map.UpdateView(map.CentralPoint, map.Scale / 4);
            Assert.Equal("1:" + SymeLor.GeoMarketing.Shared.Tools.NumberToString(map.Scale, 0), panels.Panels[5].Text);
            Assert.NotEqual(fitted, shown());
        }

        // J22: Return in the "Go to bookmark" box is a click on the box, which carries no bookmark
        // (the program ended in the bookmark case): the map stays; a bookmark picked from the list
        // shows its section.
        [Fact]
        public void ReturnInTheBookmarkBox_LeavesTheMap_AndAPickedBookmarkShowsItsSection()
        {
            Map map = Squares().Map;
            Form main = GuiComponentAccessor.Instance.MdiParent;
            ComboBoxTool box = (ComboBoxTool)((UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main)).Tools["MapGotoBookmark"];
            Point home = new Point(8700000, 50100000), away = new Point(13400000, 52500000);
            _started.App.Project.SetBookmarks(new System.Collections.ObjectModel.Collection<MapBookmark> { new MapBookmark("Home", home, 250000) });
            map.UpdateView(away, 250000);

            box.Text = "Hom";
            typeof(ToolBase).GetMethod("PerformClick", Any).Invoke(box, null);
            Assert.Equal(away, map.CentralPoint);
            box.SelectedIndex = 0;
            Assert.Equal(home, map.CentralPoint);
        }

        // J22: a bookmark added or renamed in Manage Bookmarks under a name in use gets the numbered
        // name, as the new-bookmark tool gives it (the dialog listed "Home" three times).
        [Fact]
        public void ManageBookmarks_AddAndRenameUnderATakenName_GetTheNumberedName()
        {
            Squares();
            _started.App.Project.SetBookmarks(new System.Collections.ObjectModel.Collection<MapBookmark> { new MapBookmark("Home", new Point(8700000, 50100000), 250000), new MapBookmark("Away", new Point(13400000, 52500000), 250000) });
            ModalDialogs.Answer(() => Tool("MapManageBookmarks"), new Dictionary<string, Action<Form>>
            {
                { "frmMapBookmarks", f => f.BeginInvoke((Action)delegate
                    {
                        ((Button)f.Controls.Find("btnAdd", true)[0]).PerformClick();
                        ((ListBox)f.Controls.Find("lbBookmarks", true)[0]).SelectedIndex = 1;
                        ((Button)f.Controls.Find("btnRename", true)[0]).PerformClick();
                        ((Button)f.Controls.Find("btnOK", true)[0]).PerformClick();
                    }) },
                { "frmGetBookmarkName", f => { f.Controls.Find("txtName", true)[0].Text = "Home"; ((Button)f.Controls.Find("btnOK", true)[0]).PerformClick(); } }
            });
            Assert.Equal(new[] { "Home", "Home (2)", "Home (1)" }, _started.App.Project.GetBookmarks().Select(b => b.Name));
        }

        // J24: the grid dialog shows the grid at the typed spacing of 5 mm, and the map draws it.
        [Fact]
        public void MapGrid_TakesTheTypedSpacingAndIsDrawn()
        {
            Map map = Squares().Map;
            int plain = Opaque(map);
            ShowGridOf5mm();
            Assert.True(map.MapGrid.Visible);
            Assert.Equal(500, map.MapGrid.Spacing);
            Assert.True(Opaque(map) > plain + 1000);
        }

        // The grid dialog of the Map Grid tool answered: grid shown, 5 mm spacing, OK.
        static void ShowGridOf5mm()
        {
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "frmMapGrid");
                if (dialog == null)
                    return;
                answer.Stop();
                ((CheckBox)dialog.Controls.Find("chkVisible", true)[0]).Checked = true;
                ((NumericUpDown)dialog.Controls.Find("numSpacing", true)[0]).Value = 5;
                dialog.Controls.OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
            };
            answer.Start();
            try { Tool("MapGrid"); } finally { answer.Dispose(); }
        }

        // J24: after the grid dialog the whole map shows the grid, as a redraw of the map shows it
        // (before, the map outside the page margins kept its picture without the grid).
        [Fact]
        public void MapGrid_RedrawsTheWholeMap()
        {
            Map map = Squares().Map;
            map.FitInMap();
            AssertTheChangeRedrawsTheWholeMap(map, ShowGridOf5mm);
        }

        // A click on an entry of the layer list's context menu.
        static Action<string> LayerListMenu(out object mapControl, out UltraToolbarsManager menu)
        {
            object control = mapControl = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            UltraToolbarsManager tools = menu = (UltraToolbarsManager)mapControl.GetType().GetField("ultraToolbarsManager1", Any).GetValue(mapControl);
            return key => control.GetType().GetMethod("Handle_ultraToolbarsManager1_ToolClick", Any).Invoke(control, new object[] { tools, new ToolClickEventArgs(tools.Tools[key], null) });
        }

        // J26: the layer list's context menu copies the work layer (then offers to paste it),
        // pastes it into the map and opens the dialogs of the layer defaults.
        [Fact]
        public void LayerListMenu_CopiesAndPastesTheLayerAndOpensItsDefaults()
        {
            Map map = Squares().Map;
            object mapControl;
            UltraToolbarsManager menu;
            Action<string> click = LayerListMenu(out mapControl, out menu);
            mapControl.GetType().GetMethod("SelectWorkLayer", Any).Invoke(mapControl, null);

            click("CopyLayer");
            mapControl.GetType().GetMethod("Handle_ultraToolbarsManager1_BeforeToolDropdown", Any).Invoke(mapControl, new object[] { menu, new BeforeToolDropdownEventArgs(menu.Tools["ContextMenu"]) });
            Assert.True(menu.Tools["PasteLayer"].SharedProps.Enabled);
            click("PasteLayer");
            Assert.Equal(2, map.MapLayers.Count);
            Assert.Equal(1, ModalDialogs.Close("frmLoadSaveDefaultSettings", () => click("SaveDefaults")));
            Assert.Equal(1, ModalDialogs.Close("frmLoadSaveDefaultSettings", () => click("LoadDefaults")));
        }

        // J26: a group made of two layers picked from the top down (as the user clicks them in
        // the layer list) keeps them in their order: the upper one stays drawn over the lower one.
        [Fact]
        public void LayerListMenu_GroupOfLayersPickedFromTheTop_KeepsTheirOrder()
        {
            Map map = Squares().Map;
            object mapControl;
            UltraToolbarsManager menu;
            Action<string> click = LayerListMenu(out mapControl, out menu);
            Tool("InsertPointLayer");
            Tool("InsertLineLayer");
            Infragistics.Win.UltraWinTree.UltraTree tree = (Infragistics.Win.UltraWinTree.UltraTree)mapControl.GetType().GetField("treeLayers", Any).GetValue(mapControl);
            foreach (Infragistics.Win.UltraWinTree.UltraTreeNode node in tree.Nodes)
                node.Selected = ((MapLayer)node.Tag).Layer.Type != LayerType.Polygon;

            click("CreateLayerGroup");
            MapElementGroup group = map.ElementRoot.MapElements.OfType<MapElementGroup>().Single();
            Assert.Equal(new[] { LayerType.Point, LayerType.Line }, group.MapElements.Cast<MapLayer>().Select(ml => ml.Layer.Type).ToArray());
        }

        // J26: the layer list's "go to owner layer" makes the work layer's owner layer the work
        // layer (inserted into the map), and "go to member layer" goes back to its member layer.
        [Fact]
        public void LayerListMenu_GoToOwnerLayerAndBack_MakesEachTheWorkLayer()
        {
            MapLayer squares = Squares();
            Map map = squares.Map;
            squares.Layer.InternalLayer.CreateOwnerLayer();
            object mapControl;
            UltraToolbarsManager menu;
            Action<string> click = LayerListMenu(out mapControl, out menu);
            mapControl.GetType().GetMethod("SelectWorkLayer", Any).Invoke(mapControl, null);
            mapControl.GetType().GetMethod("Handle_ultraToolbarsManager1_BeforeToolDropdown", Any).Invoke(mapControl, new object[] { menu, new BeforeToolDropdownEventArgs(menu.Tools["ContextMenu"]) });

            click("GoToOwnerLayer-" + squares.Layer.OwnerLayer.Key);
            Assert.Equal(squares.Layer.OwnerLayer.Key, map.WorkLayer.Layer.Key);
            click("GoToMemberLayer");
            Assert.Same(squares, map.WorkLayer);
        }

        // J26: Export in the layer list's context menu goes to the layer export of the ribbon's
        // ExportLayer tool (its dialog offers the export formats the licence allows: none here).
        [Fact]
        public void LayerListMenu_ExportGoesToTheLayerExport()
        {
            object mapControl = GuiComponentAccessor.Instance.MdiParent.GetType().GetProperty("MapControl", Any).GetValue(GuiComponentAccessor.Instance.MdiParent);
            Delegate export = (Delegate)mapControl.GetType().GetField("ExportLayerClicked", Any).GetValue(mapControl);
            Assert.Equal("mcMapExportLayer", Assert.Single(export.GetInvocationList()).Method.Name);
        }

        // J26: the layer defaults loaded from the ribbon (all parts) give the layer its saved look
        // in the window.
        [Fact]
        public void LoadLayerDefaults_ShowsTheSavedLookInTheWindow()
        {
            MapLayer squares = Squares();
            Fill(squares, Color.Green);
            squares.SaveDefaultSettings(MapLayerSettingsSaveLoadFlags.All);
            Fill(squares, Color.Yellow);
            Assert.Equal(Color.Yellow.ToArgb(), WindowMiddle());
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "frmLoadSaveDefaultSettings");
                if (dialog == null)
                    return;
                answer.Stop();
                ((Button)dialog.AcceptButton).PerformClick();
            };
            answer.Start();
            try { Tool("MapLoadLayerDefaultSettings"); } finally { answer.Dispose(); }
            Assert.Equal(Color.Green.ToArgb(), WindowMiddle());
        }

        // J26: layer defaults loaded with Brushes unticked load the rest and leave the layer's
        // fill as it is.
        [Fact]
        public void LoadLayerDefaults_WithoutTheBrushes_KeepsTheLayersFill()
        {
            MapLayer squares = Squares();
            Fill(squares, Color.Green);
            squares.SaveDefaultSettings(MapLayerSettingsSaveLoadFlags.All);
            Fill(squares, Color.Yellow);
            LoadDefaultsWithout(MapLayerSettingsSaveLoadFlags.Brushes);
            Assert.Equal(Color.Yellow.ToArgb(), WindowMiddle());
        }

        // J26: layer defaults loaded with Fonts and Label visibility unticked leave the labels'
        // font and their being shown or hidden as they are.
        [Fact]
        public void LoadLayerDefaults_WithoutTheFontsAndLabelVisibility_KeepsTheLabelsAsTheyAre()
        {
            MapLayer squares = Squares();
            squares.Map.Layout.StartTransaction("TA_FormatLabel");
            squares.SetLabelVisibility(-3, SymeLor.GeoMarketing.Shared.LabelVisibility.AlwaysVisible);
            squares.Map.Layout.CommitTransaction();
            squares.SaveDefaultSettings(MapLayerSettingsSaveLoadFlags.All);
            float size = squares.GetLabelFont(squares.Layer.GetObjectKey(0)).Size;
            squares.Map.Layout.StartTransaction("TA_FormatLabel");
            squares.SetLabelVisibility(-3, SymeLor.GeoMarketing.Shared.LabelVisibility.Off);
            squares.ScaleLabelFont(-3, 3f);
            squares.Map.Layout.CommitTransaction();
            LoadDefaultsWithout(MapLayerSettingsSaveLoadFlags.Fonts, MapLayerSettingsSaveLoadFlags.LabelVisibility);
            Assert.Equal(SymeLor.GeoMarketing.Shared.LabelVisibility.Off, squares.GetLabelVisibility(squares.Layer.GetObjectKey(0)));
            Assert.Equal(size * 3, squares.GetLabelFont(squares.Layer.GetObjectKey(0)).Size);
        }

        // J26: layer defaults loaded with Label position unticked leave a moved label where it is
        // (and take the rest, the label visibility too).
        [Fact]
        public void LoadLayerDefaults_WithoutTheLabelPosition_KeepsAMovedLabelWhereItIs()
        {
            MapLayer squares = Squares();
            squares.SaveDefaultSettings(MapLayerSettingsSaveLoadFlags.All);
            int key = squares.Layer.GetObjectKey(1);
            squares.Map.Layout.StartTransaction("TA_FormatLabel");
            squares.SetLabelPoint(key, new Point(8370000, 50030000));
            squares.SetLabelVisibility(key, SymeLor.GeoMarketing.Shared.LabelVisibility.Off);
            squares.Map.Layout.CommitTransaction();
            LoadDefaultsWithout(MapLayerSettingsSaveLoadFlags.LabelPosition);
            Assert.Equal(new Point(8370000, 50030000), squares.GetLabelPoint(key));
            Assert.NotEqual(SymeLor.GeoMarketing.Shared.LabelVisibility.Off, squares.GetLabelVisibility(key));
        }

        // J26: layer defaults saved on an object layer (its objects' looks) bring back a
        // rectangle's fill changed after saving; loaded without the brushes they keep the new one.
        // The object layer has labels (the ribbon's font panel gives it a label renderer), which
        // are no default of it: saving with every tick ended in Err_NoDefaultRendererOnObjectLayer.
        [Fact]
        public void LoadLayerDefaults_OnAnObjectLayer_BringsBackTheSavedFill()
        {
            MapLayer squares = Squares();
            Map map = squares.Map;
            Tool("InsertObjectLayer");
            MapLayer objects = map.WorkLayer;
            PointF c = map.Projection.Project(map.CentralPoint);
            objects.Layer.AddRectangle(new SymeLor.GeoMarketing.Shared.RectF(c.X - 1000, c.Y + 1000, c.X + 1000, c.Y - 1000), map.Projection);
            Fill(objects, Color.Green);
            objects.BackendMapLayer.LabelRenderer = squares.BackendMapLayer.LabelRenderer;
            objects.SaveDefaultSettings(MapLayerSettingsSaveLoadFlags.All);
            Fill(objects, Color.Yellow);
            LoadDefaultsWithout(MapLayerSettingsSaveLoadFlags.Brushes);
            Assert.Equal(Color.Yellow.ToArgb(), WindowMiddle());
            LoadDefaultsWithout();
            Assert.Equal(Color.Green.ToArgb(), WindowMiddle());
        }

        // J20: the centre of the label of the first square (its ID "Area0") in layout coordinates.
        static Point LabelCentre(MapLayer squares, out int key)
        {
            key = squares.Layer.GetObjectKey(0);
            squares.Layer.SetValue(0, squares.Layer.IdColumn.Index, "Area0");
            Point[] box = squares.GetLabelRect(key, GuiComponentAccessor.Instance.ActivatedLayoutControl.DisplayContext);
            return new Point((box.Min(p => p.X) + box.Max(p => p.X)) / 2, (box.Min(p => p.Y) + box.Max(p => p.Y)) / 2);
        }

        // J20: Ctrl and the pointer over a label find its object (LayoutControl.SetLabelEditCursor),
        // so the label can be dragged.
        [Fact]
        public void LabelUnderThePointer_IsFoundToBeDragged()
        {
            MapLayer squares = Squares();
            int key;
            Point centre = LabelCentre(squares, out key);
            LayoutDisplayContext dc = GuiComponentAccessor.Instance.ActivatedLayoutControl.DisplayContext;
            Assert.Contains(key, new[] { -150, 0, 150 }.Select(dx => squares.GetObjectKeyFromLabelPos(new Point(centre.X + dx, centre.Y), dc)));
        }

        // J20: a dragged label (LayoutControl.EditLabel gives its centre's new layout point) is
        // drawn where it was dropped.
        [Fact]
        public void DraggedLabel_IsDrawnWhereItWasDropped()
        {
            MapLayer squares = Squares();
            int key;
            Point to = LabelCentre(squares, out key) + new Size(1500, 1000);
            squares.Map.Layout.StartTransaction("TA_ChangeLabelPosition");
            squares.SetLabelLayoutPoint(key, to);
            squares.Map.Layout.CommitTransaction();
            Point now = LabelCentre(squares, out key);
            Assert.InRange(now.X, to.X - 30, to.X + 30);
            Assert.InRange(now.Y, to.Y - 30, to.Y + 30);
        }

        // Load layer defaults from the ribbon, the given settings unticked in its dialog
        void LoadDefaultsWithout(params MapLayerSettingsSaveLoadFlags[] unticked)
        {
            ModalDialogs.Answer(() => Tool("MapLoadLayerDefaultSettings"), new Dictionary<string, Action<Form>>
            {
                { "frmLoadSaveDefaultSettings", f =>
                    {
                        CheckedListBox settings = f.Controls.OfType<CheckedListBox>().Single();
                        foreach (MapLayerSettingsSaveLoadFlags flag in unticked)
                            settings.SetItemChecked(settings.Items.IndexOf(flag), false);
                        ((Button)f.AcceptButton).PerformClick();
                    } }
            });
        }

        static void Fill(MapLayer mapLayer, Color color)
        {
            SymeLor.GeoMarketing.Shared.BrushDescription brush = SymeLor.GeoMarketing.Shared.BrushDescription.CreateDefault();
            brush.Foreground = color;
            mapLayer.Map.Layout.StartTransaction("TA_FormatObject");
            mapLayer.BackendMapLayer.ActiveRenderer.SetParameter("BRUSH", -3, brush);
            mapLayer.Map.Layout.CommitTransaction();
        }

        // The colour in the middle of the map window, as the window shows it (no refresh).
        static int WindowMiddle()
        {
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Application.DoEvents();
            Bitmap image = (Bitmap)lc.GetType().GetField("_cachedImage", Any).GetValue(lc);
            return image.GetPixel(image.Width / 2, image.Height / 2).ToArgb();
        }

        // J23: the projection chosen in the dialog is the map's projection, read back under its
        // own name and type; the dialog's parameter grid shows its value column whole.
        [Fact]
        public void MapProjection_StoresTheChosenProjection()
        {
            Map map = Squares().Map;
            int valuesCut = ChooseTransverseMercator();
            Assert.True(valuesCut <= 0, "the grid's columns run " + valuesCut + " px past its border");
            Assert.Equal(ProjectionType.TransverseMercator, map.Projection.ProjectionType);
            Assert.Equal("Projection_TransverseMercator", map.Projection.Name);
        }

        // J23: after the dialog the whole map shows the squares in the new projection, as a
        // redraw of the map shows them (before, the map outside the page margins kept the old picture).
        [Fact]
        public void MapProjection_RedrawsTheWholeMap()
        {
            Map map = Squares().Map;
            map.FitInMap();
            AssertTheChangeRedrawsTheWholeMap(map, () => ChooseTransverseMercator());
        }

        // The window shows after the change what a redraw of the whole map shows.
        static void AssertTheChangeRedrawsTheWholeMap(Map map, Action change)
        {
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Func<Bitmap> shown = () =>
            {
                for (int i = 0; i < 50; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                return new Bitmap((Bitmap)lc.GetType().GetField("_cachedImage", Any).GetValue(lc));
            };
            shown();
            change();
            using (Bitmap after = shown())
            {
                lc.RefreshMap(map);
                using (Bitmap redrawn = shown())
                {
                    int differing = 0;
                    for (int y = 0; y < after.Height; y++)
                        for (int x = 0; x < after.Width; x++)
                            if (after.GetPixel(x, y).ToArgb() != redrawn.GetPixel(x, y).ToArgb())
                                differing++;
                    Assert.Equal(0, differing);
                }
            }
        }

        // J23: the dialog names each parameter of the Lambert projection in words (its second
        // standard parallel showed its string key).
        [Fact]
        public void MapProjection_NamesTheLambertParametersInWords()
        {
            Squares();
            string[] names = null;
            ModalDialogs.Answer(() => Tool("MapProjection"), new Dictionary<string, Action<Form>> { { "frmProjectionProperties", dialog =>
            {
                ComboBox projections = (ComboBox)dialog.Controls.Find("cbProjections", true)[0];
                projections.SelectedIndex = projections.Items.Cast<object>().ToList().FindIndex(o => o.ToString().Contains("Lambert Conic"));
                FarPoint.Win.Spread.SheetView sheet = (FarPoint.Win.Spread.SheetView)dialog.GetType().GetField("fpSpread1_Sheet1", Any).GetValue(dialog);
                names = Enumerable.Range(0, sheet.RowCount).Select(i => sheet.Cells[i, 0].Text).ToArray();
                dialog.Close();
            } } });
            Assert.Equal(3, names.Length);
            Assert.DoesNotContain(names, n => n.Contains("_"));
        }

        // J23: a central meridian typed as 8.2 degrees is the map's 8.2 degrees, 8200000
        // millionths (the product 8199999.999... was truncated: 8.199999).
        [Fact]
        public void MapProjection_KeepsTheTypedCentralMeridian()
        {
            Map map = Squares().Map;
            ModalDialogs.Answer(() => Tool("MapProjection"), new Dictionary<string, Action<Form>> { { "frmProjectionProperties", dialog =>
            {
                ComboBox projections = (ComboBox)dialog.Controls.Find("cbProjections", true)[0];
                projections.SelectedIndex = projections.Items.Cast<object>().ToList().FindIndex(o => o.ToString().Contains("Transverse"));
                FarPoint.Win.Spread.SheetView sheet = (FarPoint.Win.Spread.SheetView)dialog.GetType().GetField("fpSpread1_Sheet1", Any).GetValue(dialog);
                sheet.Cells[0, 1].Value = 8.2;
                ((Button)dialog.Controls.Find("btnOk", true)[0]).PerformClick();
            } } });
            Assert.Equal(8200000, map.Projection.Parameters[0]);
        }

        // J32: the pen colour picked for two layers chosen in the layer list goes, in each layer, to the
        // objects that layer asks for: the selected square of the work layer and, answered Yes to all
        // objects, every square of the other layer; that one took the work layer's choice (its selected
        // objects, none) and kept its pens.
        [Fact]
        public void PenColour_ForTwoChosenLayers_GoesToTheObjectsEachLayerAsksFor()
        {
            MapLayer work = Squares();
            Map map = work.Map;
            Layer otherLayer = _started.App.Project.NewLayer("Other", LayerType.Polygon, null);
            _started.App.Project.LoadResource(otherLayer);
            for (int i = 0; i < 2; i++)
                otherLayer.AddGeoObject(new[] { new Point(8000000, 50400000 + 200000 * i), new Point(8200000, 50400000 + 200000 * i), new Point(8200000, 50600000 + 200000 * i), new Point(8000000, 50400000 + 200000 * i) });
            MapLayer other = map.InsertSorted(otherLayer);
            map.WorkLayer = work;
            work.Layer.SelectObject(0, true);
            Form main = GuiComponentAccessor.Instance.MdiParent;
            object layerList = main.GetType().GetProperty("MapControl", Any).GetValue(main);
            layerList.GetType().GetProperty("SelectedMapElements").SetValue(layerList, new System.Collections.ObjectModel.Collection<MapElement> { work, other });
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any).GetValue(null);

            ModalDialogs.Answer(() => gm.GetType().GetMethod("ApplyPenColor", Any, null, new[] { typeof(Color) }, null).Invoke(gm, new object[] { Color.Red }),
                new Dictionary<string, Action<Form>> { { "MessageBoxForm", f => f.Controls.OfType<Button>().First(b => b.Text.Contains("Yes")).PerformClick() } });

            Func<MapLayer, int, bool> red = (ml, i) => ml.Presentations.Individual.GetPen(ml.Layer.GetObjectKey(i)).Color.ToArgb() == Color.Red.ToArgb();
            Assert.Equal(new[] { true, false, true, true }, new[] { red(work, 0), red(work, 1), red(other, 0), red(other, 1) });
        }

        // Chooses Transverse Mercator in the map projection dialog; returns how far the columns
        // of its parameter grid run past its border.
        static int ChooseTransverseMercator()
        {
            int valuesCut = -1;
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.GetType().Name == "frmProjectionProperties");
                if (dialog == null)
                    return;
                answer.Stop();
                ComboBox projections = (ComboBox)dialog.Controls.Find("cbProjections", true)[0];
                projections.SelectedIndex = projections.Items.Cast<object>().ToList().FindIndex(o => o.ToString().Contains("Transverse"));
                DataGridView grid = (DataGridView)dialog.Controls.Find("fpSpread1", true)[0];
                valuesCut = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Sum(c => c.Width) - (grid.ClientSize.Width - 2);   // inside its 1 px border
                ((Button)dialog.Controls.Find("btnOk", true)[0]).PerformClick();
            };
            answer.Start();
            try { Tool("MapProjection"); } finally { answer.Dispose(); }
            return valuesCut;
        }
    }
}
