using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinToolbars;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.EditorApi
{
    /// <summary>
    /// The editor is licensed: without the feature the Backend loads no editor facade and the
    /// plug-in removes its menu. These tests begin behind both checks: the facade is made as
    /// the Backend's TryLoadEditor makes it, and the plug-in is given its editor menu's tools.
    /// </summary>
    [Collection("Started program")]
    public class EditorApiTests : IDisposable
    {
        static readonly Guid EditorGuid = new Guid("738F61DC-4EFA-4c30-BD98-12F07A878187");
        static readonly string[] EditorTools = { "StartEditor", "DeleteObjectPart", "SeparateObjectPart", "SeparateObjectToParts", "MergeObjects",
            "MergeByValue", "SplitObject", "ErrorCheck", "Generalize", "CopyObjectsTo", "AdjustImage", "ChangeSegmentation" };
        // The tools that GuiController.CreateEditorMenu makes state buttons.
        static readonly string[] StateTools = { "DeleteObjectPart", "SeparateObjectPart", "SplitObject", "ErrorCheck" };
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        readonly RegioApplication _app;
        readonly object _manager;
        readonly Project _project;

        public EditorApiTests(StartedProgram started)
        {
            _app = started.App;
            Assert.True(_app.IsPluginLoaded(EditorGuid));
            Type managerType = typeof(GeoMarketing.EditorApi.EditorApi).Assembly.GetType("SymeLor.GeoMarketing.EditorApi.EditorManager");
            _manager = managerType.GetProperty("Instance").GetValue(null);
            object guiController = Get(_manager, "GuiController");
            if (Get(guiController, "_EditorMenu") == null)
            {
                object facade = SymeLor.GeoMarketing.Editor.Facade.CreateInstance((Backend.Backend)_app.InternalApplication);
                typeof(Backend.Backend).GetField("_editorFacade", Any).SetValue(_app.InternalApplication, facade);
                managerType.GetField("_EditorFacade", Any).SetValue(_manager, facade);
                ICustomMenu menu = GuiComponentAccessor.Instance.Menu.CreateCustomMenu(EditorGuid);
                foreach (string key in EditorTools)
                    menu.AddTool(key, StateTools.Contains(key) ? CustomToolType.StateButtonTool : CustomToolType.ButtonTool, MenuToolState.All);
                guiController.GetType().GetField("_EditorMenu", Any).SetValue(guiController, menu);
            }
            _project = _app.NewProject(Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
        }

        public void Dispose()
        {
            GeoMarketing.EditorApi.EditorApi.CloseSession();
            _app.CloseProject();
        }

        static object Get(object target, string member)
        {
            PropertyInfo p = target.GetType().GetProperty(member, Any);
            return p != null ? p.GetValue(target) : target.GetType().GetField(member, Any).GetValue(target);
        }

        // A polygon layer of unit squares (in units of 10000) with a number column "Sales" of 1, 2, ...,
        // shown as the work layer of a map; the editor session is opened on that map.
        Layer EditAreas(params Point[] corners)
        {
            return EditAreas(corners.Select(c => new[] { c }).ToArray());
        }

        // The same with objects of several parts, each part a unit square.
        Layer EditAreas(params Point[][] objects)
        {
            return Edit(NewAreas(objects));
        }

        Layer NewAreas(params Point[][] objects)
        {
            Layer layer = _project.NewLayer("Areas", LayerType.Polygon, null);
            _project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            layer.BeginSetValues(new[] { sales });
            foreach (Point[] parts in objects)
            {
                int index = layer.AddGeoObject(parts.Select(c =>
                {
                    int x = 8000000 + 10000 * c.X, y = 50000000 + 10000 * c.Y;
                    return new[] { new Point(x, y), new Point(x + 10000, y), new Point(x + 10000, y + 10000), new Point(x, y + 10000), new Point(x, y) };
                }).ToArray());
                layer.SetValue(index, sales.Index, layer.ObjectCount);
            }
            layer.EndSetValues();
            return layer;
        }

        // The layer shown as the work layer of a map, over the other layers given; the editor
        // session is opened on that map.
        Layer Edit(Layer layer, params Layer[] others)
        {
            Layout layout = _project.NewLayout("Map", null, new Size(21000, 29700), false);
            _project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            layout.StartTransaction("TA_Map_AddLayer");
            Map map = page.AddMap(new RECTANGLE(500, page.Section.Height - 500, page.Section.Width - 500, 500), null);
            foreach (Layer other in others)
                map.ElementRoot.InsertLayer(other, -1);
            map.WorkLayer = map.ElementRoot.InsertLayer(layer, -1);
            layout.CommitTransaction();
            GeoMarketing.EditorApi.EditorApi.CreateSession(map);
            Assert.NotNull(GeoMarketing.EditorApi.EditorApi.InternalEditor);
            return layer;
        }

        // The Gui raises CustomToolClick when a tool of a plug-in's menu is clicked.
        static void ClickTool(string key)
        {
            typeof(GuiComponentAccessor).GetMethod("Raise_CustomToolClick", Any).Invoke(GuiComponentAccessor.Instance, new object[] { key });
        }

        // Runs the call and answers the dialog of the named form type that it shows: fill sets its
        // fields, then its accept button is pressed.
        static void Answer(string formType, Action<Form> fill, Action call)
        {
            Timer accept = new Timer { Interval = 100 };
            accept.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == formType);
                if (dialog != null)
                {
                    fill(dialog);
                    dialog.AcceptButton.PerformClick();
                }
            };
            accept.Start();
            try
            {
                call();
            }
            finally
            {
                accept.Dispose();
            }
        }

        // A part tool is chosen and the part whose square has the given corner is clicked in the
        // editor's map: the mouse move over it finds the part, the mouse down waits for the
        // button's release (posted here) and then acts on it.
        void ClickPart(string tool, Point corner)
        {
            ICustomMenu menu = (ICustomMenu)Get(Get(_manager, "GuiController"), "_EditorMenu");
            menu.GetTool(tool).Checked = true;
            ClickTool(tool);
            Form editor = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmEditor");
            Application.DoEvents();
            object layoutControl = Get(editor, "layoutControl1");
            Control display = (Control)Get(layoutControl, "DisplayControl");
            Point pixel = (Point)editor.GetType().GetMethod("TransformGeoToPixel", Any).Invoke(editor, new object[] { new Point(8005000 + 10000 * corner.X, 50005000 + 10000 * corner.Y) });
            layoutControl.GetType().GetMethod("Handle_pictLayout_MouseMove", Any).Invoke(layoutControl, new object[] { display, new MouseEventArgs(MouseButtons.None, 0, pixel.X, pixel.Y, 0) });
            PostedInput.Post(display, Win.WM_LBUTTONUP, pixel);
            layoutControl.GetType().GetMethod("Handle_pictLayout_MouseDown", Any).Invoke(layoutControl, new object[] { display, new MouseEventArgs(MouseButtons.Left, 1, pixel.X, pixel.Y, 0) });
        }

        [Fact]
        public void SeparatePartTool_ClickedOnAPartOfTheSelectedObject_MakesItAnObjectOfItsOwn()
        {
            Layer layer = EditAreas(new[] { new[] { new Point(0, 0), new Point(2, 0), new Point(4, 0) } });
            layer.SelectObject(0, true);

            ClickPart("SeparateObjectPart", new Point(2, 0));

            Assert.Equal(2, layer.ObjectCount);
            Assert.Equal(new[] { 2, 1 }, Enumerable.Range(0, 2).Select(i => layer.GetGeoObjectCoordinates(i).Length));
        }

        [Fact]
        public void DeletePartTool_ClickedOnAPartOfTheSelectedObject_RemovesThatPart()
        {
            Layer layer = EditAreas(new[] { new[] { new Point(0, 0), new Point(2, 0) } });
            layer.SelectObject(0, true);

            ClickPart("DeleteObjectPart", new Point(2, 0));

            Assert.Equal(1, layer.ObjectCount);
            Point[] left = Assert.Single(layer.GetGeoObjectCoordinates(0));
            Assert.Equal(8000000, left.Min(p => p.X));
        }

        [Fact]
        public void SplitTool_RefusedWithTwoSelectedObjects_IsNotLeftPressed()
        {
            Layer layer = EditAreas(new Point(0, 0), new Point(1, 0));
            layer.SelectObject(0, true);
            layer.SelectObject(1, true);
            ICustomMenu menu = (ICustomMenu)Get(Get(_manager, "GuiController"), "_EditorMenu");
            menu.GetTool("SplitObject").Checked = true;

            Answer("MessageBoxForm", f => { }, () => ClickTool("SplitObject"));

            Assert.False(menu.GetTool("SplitObject").Checked);
        }

        // The brightness of the editor window's picture around the middle of the unit square with
        // the given corner, as the window shows it (no refresh).
        float Brightness(Point corner)
        {
            Form editor = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmEditor");
            Application.DoEvents();
            Point pixel = (Point)editor.GetType().GetMethod("TransformGeoToPixel", Any).Invoke(editor, new object[] { new Point(8005000 + 10000 * corner.X, 50005000 + 10000 * corner.Y) });
            Bitmap image = (Bitmap)Get(Get(editor, "layoutControl1"), "_cachedImage");
            return Enumerable.Range(0, 100).Average(i => image.GetPixel(pixel.X - 5 + i % 10, pixel.Y - 5 + i / 10).GetBrightness());
        }

        [Fact]
        public void EditorWindow_ShowsASelectionWithoutRefresh()
        {
            Layer layer = EditAreas(new Point(0, 0), new Point(2, 0));
            Assert.True(Brightness(new Point(2, 0)) > 0.99f);

            layer.SelectObject(1, true);

            Assert.True(Brightness(new Point(2, 0)) < 0.9f);
            Assert.True(Brightness(new Point(0, 0)) > 0.99f);
        }

        // The part at the right edge of the window lies outside the map's own rectangle (a page),
        // inside the window's wider map-only rectangle.
        [Fact]
        public void SeparatePartTool_RepaintsThePartWithoutRefresh()
        {
            Layer layer = EditAreas(new[] { new[] { new Point(0, 0), new Point(3, 0), new Point(6, 0) } });
            layer.SelectObject(0, true);
            Assert.True(Brightness(new Point(6, 0)) < 0.9f);

            ClickPart("SeparateObjectPart", new Point(6, 0));

            Assert.Equal(2, layer.ObjectCount);
            Assert.True(Brightness(new Point(6, 0)) > 0.99f);
        }

        [Fact]
        public void WithoutTheLicence_TheEditorAddsNoMenu()
        {
            Assert.Null(GuiComponentAccessor.Instance.Menu.GetCustomMenu(EditorGuid, "EditorMenuKey"));
        }

        [Fact]
        public void MergeTool_MergesTheTwoSelectedAreas_WithTheSumOfTheirNumbers()
        {
            Layer layer = EditAreas(new Point(0, 0), new Point(1, 0));
            layer.SelectAll(true);

            // The merge tool asks for the merged object's values; its proposal is accepted.
            Answer("DialogGetMergedObjectData", dialog => { }, () => ClickTool("MergeObjects"));

            Assert.Equal(1, layer.ObjectCount);
            Assert.Equal(3, Convert.ToInt32(layer.GetValue(0, layer.Columns.GetFirstColumnWithName("Sales").Index)));
        }

        // J59: "Set all columns to" the second area's ID gives the merged area that ID (it was its
        // position in the ID list, "1"), as the dialog shows it.
        [Fact]
        public void MergeTool_SetAllColumnsToAnArea_TakesItsId()
        {
            Layer layer = EditAreas(new Point(0, 0), new Point(1, 0));
            layer.BeginSetValues(new[] { layer.IdColumn });
            layer.SetValue(0, layer.IdColumn.Index, "A");
            layer.SetValue(1, layer.IdColumn.Index, "B");
            layer.EndSetValues();
            layer.SelectAll(true);

            Answer("DialogGetMergedObjectData", dialog => ((ComboBox)dialog.Controls.Find("cbAllColumns", true)[0]).SelectedItem = "B", () => ClickTool("MergeObjects"));

            Assert.Equal("B", layer.GetFormattedValue(0, layer.IdColumn.Index));
        }

        [Fact]
        public void MergeByValueTool_AsProposed_KeepsTheAreasOfDifferentValuesApart()
        {
            // Sales is 1, 2 and 3; the proposed count of characters keeps the values whole.
            Layer layer = EditAreas(new Point(0, 0), new Point(1, 0), new Point(2, 0));

            Answer("DialogMergeObjectsUsingData", dialog => dialog.Controls.OfType<ComboBox>().Single().SelectedItem = "Sales", () => ClickTool("MergeByValue"));

            Assert.Equal(3, layer.ObjectCount);
        }

        // J59: the merge by value dialog offers each calculation once (it listed every name of the
        // enum, the other version's too: Overwrite four times, NoOperation twice).
        [Fact]
        public void MergeByValueDialog_OffersEachCalculationOnce()
        {
            EditAreas(new Point(0, 0), new Point(1, 0));
            object[] offered = null;

            Answer("DialogMergeObjectsUsingData", dialog => offered = ((System.Collections.IList)dialog.Controls.OfType<DataGridView>().Single().Columns.OfType<DataGridViewComboBoxColumn>().Single().DataSource).Cast<object>().ToArray(), () => ClickTool("MergeByValue"));

            Assert.Equal(offered.Distinct().Count(), offered.Length);
        }

        // "Copy objects to" a polygon layer with nothing selected selects all for the copy; the
        // copy cancelled at its progress (as its window's Cancel does) leaves nothing selected,
        // from the line work layer (its own branch) as from a polygon one.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CopyObjectsToTool_CancelledAtItsProgress_LeavesNothingSelected(bool lines)
        {
            Layer layer = NewAreas(new[] { new Point(0, 0) }, new[] { new Point(2, 0) });
            if (lines)
            {
                layer = _project.NewLayer("Lines", LayerType.Line, null);
                _project.LoadResource(layer);
                layer.AddGeoObject(new[] { new[] { new Point(8000000, 50000000), new Point(8010000, 50000000), new Point(8010000, 50010000) } });
            }
            Edit(layer);
            Layer target = _project.NewLayer("Target", LayerType.Polygon, null);
            _project.LoadResource(target);
            SymeLor.GeoMarketing.Interfaces.IProgress progress = (SymeLor.GeoMarketing.Interfaces.IProgress)_app.InternalApplication;
            SymeLor.GeoMarketing.Interfaces.ProgressHandler cancel = p => { if (p.ID == "Progress_PasteGeoObjects") p.CancelAll(); };
            progress.ProgressStart += cancel;
            try
            {
                ClickTool("CopyObjectsTo" + target.Key);
            }
            finally
            {
                progress.ProgressStart -= cancel;
            }

            Assert.Equal(0, target.ObjectCount);
            Assert.False(layer.IsAnySelected());
        }

        [Fact]
        public void SegmentationTool_SegmentsTheAreasOfTheWorkLayer()
        {
            Layer layer = EditAreas(new Point(0, 0), new Point(1, 0));

            ClickTool("ChangeSegmentation");

            Assert.True(layer.IsSegmented);
        }

        // J59: the editor's main menu popup (as CreateEditorMenu builds it) is a ribbon tab; opened, it names the
        // segmentation the tool switches to (the caption, refreshed only as the popup dropped down, stayed undefined).
        [Fact]
        public void EditorRibbonTab_NamesTheSegmentationTheToolSwitchesTo()
        {
            EditAreas(new Point(0, 0));
            ICustomMenu menu = (ICustomMenu)Get(Get(_manager, "GuiController"), "_EditorMenu");
            ICustomTool editor = menu.AddTool("Editor", CustomToolType.PopupTool, MenuToolState.All);
            editor.AddTool(menu.GetTool("ChangeSegmentation"));
            ICustomToolbar bar = menu.AddToolbar("EditorMainToolbar");
            bar.AddTool(editor);
            bar.AddToMainMenu(new[] { -1 });
            GuiComponentAccessor.Instance.Menu.AddCustomMenu(menu);
            try
            {
                MenuStrip ribbon = (MenuStrip)GuiComponentAccessor.Instance.MdiParent.Controls.Find("RibbonMenuStrip", true)[0];
                Application.DoEvents();
                ToolStripMenuItem tab = ribbon.Items.OfType<ToolStripMenuItem>().Single(i => i.Tag is RibbonTab && ((RibbonTab)i.Tag).Key.EndsWith("|Editor"));
                tab.ShowDropDown();
                ToolStripItem tool = tab.DropDownItems.Cast<ToolStripItem>().Single(i => i.Tag is ToolBase && ((ToolBase)i.Tag).Key.EndsWith("|ChangeSegmentation"));
                tab.HideDropDown();
                Assert.Equal(((StringTable)_manager.GetType().GetProperty("StringTable").GetValue(null)).Get("tbChangeSegmentation_ToSegmented_Caption"), tool.Text);
            }
            finally
            {
                GuiComponentAccessor.Instance.Menu.RemoveCustomMenu(menu);
            }
        }

        // The layer list shows the editor's map while the editor is active; the tool generalizes
        // the layers selected there (the work layer).
        [Fact]
        public void GeneralizeTool_GeneralizesTheWorkLayerOfTheEditor()
        {
            // A circle of about 500 m radius with 72 vertices.
            Layer layer = NewAreas();
            layer.AddGeoObject(new[] { Enumerable.Range(0, 73).Select(i => new Point(8000000 + (int)Math.Round(5000 * Math.Cos(i * Math.PI / 36)), 50000000 + (int)Math.Round(5000 * Math.Sin(i * Math.PI / 36)))).ToArray() });
            Edit(layer);

            Answer("DialogGeneralize", dialog =>
            {
                NumericUpDown[] values = dialog.Controls.OfType<NumericUpDown>().ToArray();
                values[0].Value = 30000;
                values[1].Value = 1000;
            }, () => ClickTool("Generalize"));

            Assert.InRange(layer.GetGeoObjectCoordinates(0)[0].Length, 4, 71);
        }

        [Fact]
        public void ErrorChecker_ListsTheGapAndTheOverlap_EachWithItsObjects()
        {
            // Eight squares around an empty middle square (a gap), and apart from them two 2 x 1
            // rectangles lying half over each other (an overlap), and two 8 x 8 squares side by side
            // whose shared edge bows from the left one into the right one (an overlap meeting only at
            // the shared corners); the objects are named by their IDs.
            Layer layer = NewAreas(Enumerable.Range(0, 9).Where(i => i != 4).Select(i => new[] { new Point(i % 3, i / 3) }).ToArray());
            foreach (int x in new[] { 8100000, 8110000 })
                layer.AddGeoObject(new[] { 0, 1, 2, 2, 1, 0, 0 }.Select((dx, i) => new Point(x + 10000 * dx, i >= 3 && i < 6 ? 50010000 : 50000000)).ToArray());
            foreach (int[] xy in new[] { new[] { 36, 0, 28, 0, 28, 8, 36, 8, 36, 0 }, new[] { 28, 0, 20, 0, 20, 8, 28, 8, 32, 3, 28, 0 } })
                layer.AddGeoObject(Enumerable.Range(0, xy.Length / 2).Select(i => new Point(8000000 + 10000 * xy[2 * i], 50000000 + 10000 * xy[2 * i + 1])).ToArray());
            layer.BeginSetValues(new[] { layer.IdColumn });
            for (int i = 0; i < layer.ObjectCount; i++)
                layer.SetValue(i, layer.IdColumn.Index, "ID" + i);
            layer.EndSetValues();
            Edit(layer);

            // The error check tool shows the error checker beside the editor; its first button starts the check.
            ICustomMenu menu = (ICustomMenu)Get(Get(_manager, "GuiController"), "_EditorMenu");
            menu.GetTool("ErrorCheck").Checked = true;
            ClickTool("ErrorCheck");
            UserControl checker = (UserControl)Get(Get(_manager, "GuiController"), "ErrorCheckerControl");
            object start = ((Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)Get(checker, "ultraToolbarsManager1")).Tools["StartErrorCheck"];
            start.GetType().GetMethod("PerformClick", Any).Invoke(start, null);
            // the list and its state readable (the toolbar's unused dock areas have no width)
            Workable.Assert((Control)Get(checker, "pnlFill"));

            ListView errors = (ListView)Get(checker, "lvErrors");
            // One entry each, naming the objects around the gap and the two overlapping ones.
            Assert.Equal(new[] { "Areas: ID1, Areas: ID3, Areas: ID4, Areas: ID6", "Areas: ID10, Areas: ID11", "Areas: ID8, Areas: ID9" },
                errors.Items.Cast<ListViewItem>().Select(e => string.Join(", ", e.SubItems[1].Text.Split(new[] { ", " }, StringSplitOptions.None).OrderBy(o => o, StringComparer.Ordinal))).OrderBy(o => o, StringComparer.Ordinal));
            Assert.All(errors.Items.Cast<ListViewItem>(), e => Assert.Equal("Error checker control error text gap or overlap", e.Text));

            // Clicked again, the tool hides the error checker, which lets go of the map.
            menu.GetTool("ErrorCheck").Checked = false;
            ClickTool("ErrorCheck");
            Assert.False((bool)Get(checker, "Initialized"));
        }

        // J60: every row selected, Auto correct corrects each of the listed errors, though each
        // correction takes rows out of the list.
        [Fact]
        public void ErrorChecker_AutoCorrectOfAllRowsSelected_CorrectsEachDuplicate()
        {
            Layer layer = EditAreas(new Point(0, 0), new Point(0, 0), new Point(2, 0), new Point(2, 0), new Point(4, 0), new Point(4, 0));
            ICustomMenu menu = (ICustomMenu)Get(Get(_manager, "GuiController"), "_EditorMenu");
            menu.GetTool("ErrorCheck").Checked = true;
            ClickTool("ErrorCheck");
            UserControl checker = (UserControl)Get(Get(_manager, "GuiController"), "ErrorCheckerControl");
            UltraToolbarsManager tools = (UltraToolbarsManager)Get(checker, "ultraToolbarsManager1");
            object start = tools.Tools["StartErrorCheck"];
            start.GetType().GetMethod("PerformClick", Any).Invoke(start, null);
            ListView errors = (ListView)Get(checker, "lvErrors");
            Assert.Equal(6, errors.Items.Count);
            // the list as the pane shows it (the selection needs its window)
            Assert.NotEqual(IntPtr.Zero, errors.Handle);
            foreach (ListViewItem item in errors.Items)
                item.Selected = true;

            object correct = tools.Tools["AutoCorrect"];
            correct.GetType().GetMethod("PerformClick", Any).Invoke(correct, null);

            Assert.Equal(3, layer.ObjectCount);
            Assert.Empty(errors.Items);
            menu.GetTool("ErrorCheck").Checked = false;
            ClickTool("ErrorCheck");
        }

        // A layer "Districts" of one area like square 0, whose right border runs from its corner
        // (1, 0) out to x = 1.5 and back to its corner (1, 1); its ID is "D0".
        Layer Districts()
        {
            Layer districts = _project.NewLayer("Districts", LayerType.Polygon, null);
            _project.LoadResource(districts);
            districts.AddGeoObject(new[] { new[] { 0, 0, 10000, 0, 15000, 5000, 10000, 10000, 0, 10000, 0, 0 } }.Select(xy => Enumerable.Range(0, 6).Select(i => new Point(8000000 + xy[2 * i], 50000000 + xy[2 * i + 1])).ToArray()).ToArray());
            districts.BeginSetValues(new[] { districts.IdColumn });
            districts.SetValue(0, districts.IdColumn.Index, "D0");
            districts.EndSetValues();
            return districts;
        }

        // J59: with the vertices shown, a Shift click on the selected square's corner (1, 0) and one
        // on its corner (1, 1) select the edge between them; S puts the reference layer's border
        // between the two corners in its place (Return takes it).
        [Fact]
        public void ShiftClickedSection_S_ReplacesItByTheBorderOfTheReferenceLayer()
        {
            Layer layer = Edit(NewAreas(new[] { new Point(0, 0) }), Districts());
            layer.SelectObject(0, true);
            Form editor = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmEditor");
            _manager.GetType().GetMethod("ToggleVertexDisplay", Any).Invoke(_manager, new[] { Get(editor, "WorkLayer") });
            object layoutControl = Get(editor, "layoutControl1");
            Control display = (Control)Get(layoutControl, "DisplayControl");
            object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", Any).GetValue(null);
            byte[] held = (byte[])keyboard.GetType().GetField("key_state_table", Any).GetValue(keyboard);
            held[(int)Keys.ShiftKey] = 0x80;
            try
            {
                foreach (int y in new[] { 50000000, 50010000 })
                {
                    Application.DoEvents();
                    Point pixel = (Point)editor.GetType().GetMethod("TransformGeoToPixel", Any).Invoke(editor, new object[] { new Point(8010000, y) });
                    layoutControl.GetType().GetMethod("Handle_pictLayout_MouseMove", Any).Invoke(layoutControl, new object[] { display, new MouseEventArgs(MouseButtons.None, 0, pixel.X, pixel.Y, 0) });
                    // S and Return for the loop of the selected section
                    if (y == 50010000)
                    {
                        PostedInput.Post(display, Win.WM_KEYDOWN, Point.Empty, (int)Keys.S);
                        PostedInput.Post(display, Win.WM_KEYDOWN, Point.Empty, (int)Keys.Return);
                    }
                    editor.GetType().GetMethod("Handle_layoutControl1_MouseDown", Any).Invoke(editor, new object[] { layoutControl, new MouseEventArgs(MouseButtons.Left, 1, pixel.X, pixel.Y, 0), false });
                }
            }
            finally
            {
                held[(int)Keys.ShiftKey] = 0;
            }

            Assert.Contains(new Point(8015000, 50005000), layer.GetGeoObjectCoordinates(0)[0]);
        }

        // J60: with Districts ticked as a reference layer, the hierarchy error of the district
        // whose border the square does not cover names the district.
        [Fact]
        public void ErrorChecker_WithAReferenceLayer_NamesTheObjectOfTheHierarchyError()
        {
            Edit(NewAreas(new[] { new Point(0, 0) }), Districts());

            ICustomMenu menu = (ICustomMenu)Get(Get(_manager, "GuiController"), "_EditorMenu");
            menu.GetTool("ErrorCheck").Checked = true;
            ClickTool("ErrorCheck");
            UserControl checker = (UserControl)Get(Get(_manager, "GuiController"), "ErrorCheckerControl");
            ((ListView)Get(checker, "lvReferenceLayers")).Items.Cast<ListViewItem>().Single(i => i.Text == "Districts").Checked = true;
            object start = ((Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)Get(checker, "ultraToolbarsManager1")).Tools["StartErrorCheck"];
            start.GetType().GetMethod("PerformClick", Any).Invoke(start, null);

            ListView errors = (ListView)Get(checker, "lvErrors");
            // the district whose bowed border no square covers (the gap between the layers is
            // listed without objects)
            Assert.Equal("Districts: D0", errors.Items.Cast<ListViewItem>().Single(e => e.Text == "Error checker control error text hierarchy").SubItems[1].Text);
            menu.GetTool("ErrorCheck").Checked = false;
            ClickTool("ErrorCheck");
        }

        // The editor on one area, with a 20 x 10 picture over its whole map, in a new image layer that
        // is the map's work layer; the picture is selected.
        ImageElement EditImage(out Form editor)
        {
            EditAreas(new Point(0, 0));
            editor = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmEditor");
            Map map = (Map)Get(editor, "Map");
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap bitmap = new Bitmap(20, 10))
                bitmap.Save(png);
            Layer images = _project.NewLayer("Images", LayerType.Image, null);
            map.WorkLayer = map.InsertLayer(images.Key, -1);
            ImageElement image = images.AddImage(map.LayoutToProjected(map.Rectangle), map.Projection, png);
            images.SelectObject(image.Index, true);
            return image;
        }

        // Adjust image on a selected image of the editor's map: the dialog's Set ref point tool, then a
        // click on the image and one on the map (the rubber band's move and click, posted) add that pair.
        [Fact]
        public void AdjustImageDialog_SetRefPoint_AClickOnTheImageThenOnTheMapAddsAPair()
        {
            Form editor;
            ImageElement image = EditImage(out editor);
            ClickTool("AdjustImage");
            Form dialog = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "DialogAdjustImage");
            dialog.Controls.OfType<ToolStrip>().Single().Items[0].PerformClick();

            object layoutControl = Get(editor, "layoutControl1");
            Control display = (Control)Get(layoutControl, "DisplayControl");
            Point onImage = new Point(display.Width / 2, display.Height / 2);
            Point onMap = (Point)editor.GetType().GetMethod("TransformGeoToPixel", Any).Invoke(editor, new object[] { new Point(8005000, 50005000) });
            layoutControl.GetType().GetMethod("Handle_pictLayout_MouseMove", Any).Invoke(layoutControl, new object[] { display, new MouseEventArgs(MouseButtons.None, 0, onImage.X, onImage.Y, 0) });
            PostedInput.Post(display, Win.WM_MOUSEMOVE, onMap);
            PostedInput.Post(display, Win.WM_LBUTTONDOWN, onMap);
            layoutControl.GetType().GetMethod("Handle_pictLayout_MouseDown", Any).Invoke(layoutControl, new object[] { display, new MouseEventArgs(MouseButtons.Left, 1, onImage.X, onImage.Y, 0) });

            ImageGeoReferencePoint pair = Assert.Single(image.GeoReferencePoints);
            Assert.InRange(pair.GeoPoint.X, 8004000, 8006000);
            Assert.Single(dialog.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>());
        }

        // J59: an image of the editor's map with three reference points; the dialog's Ref points
        // visible button draws a point at each of them in the editor window.
        [Fact]
        public void AdjustImageDialog_RefPointsVisible_DrawsTheImagesReferencePoints()
        {
            Form editor;
            ImageElement image = EditImage(out editor);
            Point[] geo = { new Point(8002000, 50002000), new Point(8008000, 50002000), new Point(8005000, 50008000) };
            image.GeoReferencePoints = new[] { new ImageGeoReferencePoint(geo[0], new PointF(2, 8)), new ImageGeoReferencePoint(geo[1], new PointF(18, 8)), new ImageGeoReferencePoint(geo[2], new PointF(10, 2)) };
            ClickTool("AdjustImage");
            Form dialog = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "DialogAdjustImage");
            Control layoutControl = (Control)Get(editor, "layoutControl1");
            layoutControl.GetType().GetMethod("RefreshLayout", Type.EmptyTypes).Invoke(layoutControl, null);
            Bitmap hidden = new Bitmap((Bitmap)Get(layoutControl, "_cachedImage"));

            dialog.Controls.OfType<ToolStrip>().Single().Items[2].PerformClick();

            // Around each reference point the editor's picture changes.
            Bitmap shown = (Bitmap)Get(layoutControl, "_cachedImage");
            foreach (Point p in geo)
            {
                Point at = (Point)editor.GetType().GetMethod("TransformGeoToPixel", Any).Invoke(editor, new object[] { p });
                Assert.Contains(Enumerable.Range(0, 13 * 13), i => shown.GetPixel(at.X - 6 + i % 13, at.Y - 6 + i / 13) != hidden.GetPixel(at.X - 6 + i % 13, at.Y - 6 + i / 13));
            }
        }

        // J59: three reference points move the image (20 x 10 pixels) to their place; the selection frame that the
        // editor's layout control draws around it (the element's projected rectangle) moves with it.
        [Fact]
        public void AdjustImage_ThreeRefPoints_MoveTheSelectionFrameWithThePicture()
        {
            Form editor;
            ImageElement image = EditImage(out editor);
            Map map = (Map)Get(editor, "Map");

            image.GeoReferencePoints = new[] { new ImageGeoReferencePoint(new Point(8010000, 50010000), new PointF(0, 0)),
                new ImageGeoReferencePoint(new Point(8030000, 50010000), new PointF(20, 0)), new ImageGeoReferencePoint(new Point(8010000, 50000000), new PointF(0, 10)) };

            RectF frame = image.GetProjectedRectangle(map.Projection);
            Point a = map.Projection.InternalProjection.Unproject(new PointF(frame.Left, frame.Top)), b = map.Projection.InternalProjection.Unproject(new PointF(frame.Right, frame.Bottom));
            Assert.Equal(new[] { 80100, 500000, 80300, 500100 }, new[] { Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y) }.Select(v => (int)Math.Round(v / 100.0)));
        }

        // J59: Adjust image on the editor's area layer asks for a picture and puts it in a new image layer, in a
        // rectangle of the map (its object's centre and size on the ground); the picture is drawn over that rectangle
        // (it was drawn about 0.8 times as large, the size on the ground taken for degrees).
        [Fact]
        public void AdjustImage_DrawsTheChosenPictureOverItsRectangle()
        {
            EditAreas(new Point(0, 0));
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap bitmap = new Bitmap(60, 40))
                bitmap.Save(png);
            bool chosen = false;
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                FileDialog dialog = Application.OpenForms.Cast<Form>().Where(f => f.Modal).Select(f => f.GetType().GetField("owner", Any)?.GetValue(f) as FileDialog).FirstOrDefault(d => d != null);
                if (dialog != null && !chosen)
                    chosen = ModalDialogs.Choose(dialog, png);
            };
            answer.Start();
            try { ClickTool("AdjustImage"); }
            finally { answer.Dispose(); }

            Map map = (Map)Get(Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmEditor"), "Map");
            ImageElement image = (ImageElement)map.WorkLayer.Layer.GetObjectLayerElement(0);
            GeoMarketing.Interfaces.IProjection projection = map.Projection.InternalProjection;
            RectF rect = (RectF)Get(image, "BackendElement").GetType().GetMethod("GetMapRectangle").Invoke(Get(image, "BackendElement"), new object[] { projection });
            PointF topLeft = image.GeoToImagePosition(projection.Unproject(new PointF(rect.Left, rect.Top)), map), bottomRight = image.GeoToImagePosition(projection.Unproject(new PointF(rect.Right, rect.Bottom)), map);
            Assert.Equal(new[] { 0.0, 0, 60, 40 }, new[] { topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y }.Select(v => Math.Round(v)));
        }

        // J59: File Exit with an image layer in the editor's map; Return on the save question answers Yes,
        // "save in root map" as proposed, and the root map keeps the image layer (no error window).
        [Fact]
        public void AskSave_ReturnSavesTheImageLayerIntoTheRootMap()
        {
            Form editor;
            Layer images = EditImage(out editor).Layer;

            ModalDialogs.Answer(() => Assert.True((bool)_manager.GetType().GetMethod("ContinueClosingIfDirty", Any).Invoke(_manager, null)),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "DialogAskSave", d => PostedInput.Key(d.ActiveControl ?? d, Keys.Return) } });
            Layout root = _project.Layouts.Cast<Layout>().Single(l => l.Name == "Map");
            Assert.Contains(root.Maps[0].MapLayers.Cast<MapLayer>(), l => l.Layer.Key == images.Key);
        }

        // J59: closing the editor's window, Return on the save question saves into the root map, whose layout (open)
        // now shows the new image layer: nothing more is asked (the layer was offered a second time for saving).
        [Fact]
        public void EditorWindowClosed_AfterTheSaveIntoTheRootMap_AsksNothingMore()
        {
            Form editor;
            EditImage(out editor);

            int asked = ModalDialogs.Answer(() => editor.Close(), new System.Collections.Generic.Dictionary<string, Action<Form>>
            {
                { "DialogAskSave", d => PostedInput.Key(d.ActiveControl ?? d, Keys.Return) },
                { "frmSaveDocuments", d => d.DialogResult = DialogResult.No }
            });

            Assert.Equal(1, asked);
            Assert.True(editor.IsDisposed);
        }

        // J59: after the save into the root map (with the session's north arrow), the editor starts again
        // on that map (no error window "InvalidLayoutObjectPosition").
        [Fact]
        public void AskSave_AfterTheSaveIntoTheRootMapTheEditorStartsAgainOnIt()
        {
            Form editor;
            EditImage(out editor);
            ModalDialogs.Answer(() => Assert.True((bool)_manager.GetType().GetMethod("ContinueClosingIfDirty", Any).Invoke(_manager, null)),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "DialogAskSave", d => PostedInput.Key(d.ActiveControl ?? d, Keys.Return) } });
            GeoMarketing.EditorApi.EditorApi.CloseSession();

            Map root = _project.Layouts.Cast<Layout>().Single(l => l.Name == "Map").Maps[0];
            ModalDialogs.Answer(() => GeoMarketing.EditorApi.EditorApi.CreateSession(root), new System.Collections.Generic.Dictionary<string, Action<Form>>());
            Assert.Single(Application.OpenForms.Cast<Form>(), f => f.GetType().Name == "frmEditor");
        }

        // J59: the save into the root map puts its north arrow and scale bar back where the session took
        // them from, though the editor's window sized the session map after they were copied into it.
        [Fact]
        public void AskSave_TheRootMapsNorthArrowAndScaleBarKeepTheirPlace()
        {
            Form editor;
            EditImage(out editor);
            Map root = _project.Layouts.Cast<Layout>().Single(l => l.Name == "Map").Maps[0];
            RectF arrow = root.GetNorthArrow().Rectangle, scale = root.GetMapScale().Rectangle;
            ModalDialogs.Answer(() => Assert.True((bool)_manager.GetType().GetMethod("ContinueClosingIfDirty", Any).Invoke(_manager, null)),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "DialogAskSave", d => PostedInput.Key(d.ActiveControl ?? d, Keys.Return) } });

            RectF a = root.GetNorthArrow().Rectangle, s = root.GetMapScale().Rectangle;
            Assert.Equal(new[] { arrow.Left, arrow.Top, arrow.Right, arrow.Bottom, scale.Left, scale.Top, scale.Right, scale.Bottom }.Select(v => Math.Round(v, 1)),
                new[] { a.Left, a.Top, a.Right, a.Bottom, s.Left, s.Top, s.Right, s.Bottom }.Select(v => Math.Round(v, 1)));

            // A second saved session (its map zoomed) leaves the scale bar's labels at 12 points (not 12 layout units).
            GeoMarketing.EditorApi.EditorApi.CloseSession();
            ModalDialogs.Answer(() => GeoMarketing.EditorApi.EditorApi.CreateSession(root), new System.Collections.Generic.Dictionary<string, Action<Form>>());
            ((Map)Get(Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmEditor"), "Map")).Scale *= 0.8f;
            ModalDialogs.Answer(() => Assert.True((bool)_manager.GetType().GetMethod("ContinueClosingIfDirty", Any).Invoke(_manager, null)),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "DialogAskSave", d => PostedInput.Key(d.ActiveControl ?? d, Keys.Return) } });
            Assert.Equal(12f, root.GetMapScale().Font.Size, 1);
        }

        // The layout tool New Section is disabled in the active editor window, as the other layout
        // tools are: on the editor's one page it put a new section before it, and the editor, which
        // finds its map on the first page, lost it ("index out of range" at File New Project).
        [Fact]
        public void NewSectionTool_IsDisabledInTheActiveEditorWindow()
        {
            EditAreas(new Point(0, 0));
            Application.DoEvents();

            Form main = GuiComponentAccessor.Instance.MdiParent;
            UltraToolbarsManager ribbon = (UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main);
            Assert.False(ribbon.Tools["LayoutNavigationNewSection"].SharedProps.Enabled);
        }

        [Fact]
        public void EditorWindow_DrawsTheWorkLayerInItsMap()
        {
            EditAreas(new Point(0, 0), new Point(1, 0), new Point(0, 1));

            // The editor's layout control fills its window (frmEditor.UpdateLayout on the window's
            // resize) and shows its one map over the whole control (map-only mode); the drawn image
            // holds the borders of the squares around its centre, where the map is centred on them.
            Form editor = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "frmEditor");
            Application.DoEvents();
            Control layoutControl = (Control)Get(editor, "layoutControl1");
            Assert.True(editor.ClientSize.Width > 292);
            Assert.Equal(editor.ClientSize, layoutControl.Size);
            layoutControl.GetType().GetMethod("RefreshLayout", Type.EmptyTypes).Invoke(layoutControl, null);
            Bitmap image = (Bitmap)Get(layoutControl, "_cachedImage");
            Assert.Contains(Enumerable.Range(0, 41 * 41), i => image.GetPixel(image.Width / 2 - 20 + i % 41, image.Height / 2 - 20 + i / 41).GetBrightness() < 0.5f);
        }
    }
}
