using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using static SymeLor.GeoMarketing.Tests.ModalDialogs;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J13, the table window: the layer list opens it, its new-column dialog makes a formula column
    /// through the formula dialog.
    /// </summary>
    [Collection("Started program")]
    public class TableWindowTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public TableWindowTests(StartedProgram started)
        {
            _started = started;
            if (started.App.Project == null)
                started.App.NewProject(Path.Combine(started.Dir, "tables.rgx"));
        }

        static object Field(object o, string name)
        {
            Type t = o.GetType();
            while (t.GetField(name, Any) == null) t = t.BaseType;
            return t.GetField(name, Any).GetValue(o);
        }

        // The table window of the layer, and its grid
        static Form TableOf(Layer layer)
        {
            return GuiComponentAccessor.Instance.MdiParent.MdiChildren.Single(f => f.GetType().Name == "frmLayer" && f.GetType().GetProperty("LayerClass", Any).GetValue(f) == layer);
        }

        static FarPoint.Win.Spread.FpSpread GridOf(Form table)
        {
            return (FarPoint.Win.Spread.FpSpread)Field(table.GetType().GetProperty("LayerTableControl", Any).GetValue(table), "_grid1");
        }

        // J13: the layer list's "open table" opens the layer's table window showing its rows; the ribbon
        // sorts it, adds a column and removes it in the table structure; the table's new column, given a
        // formula built in the formula dialog (Sales times the constant 2), computes its values; the
        // ribbon's link column fills a new column from another layer.
        [Fact]
        public void LayerListOpensTheTable_WhichSortsRestructuresAndComputesFormulaAndLinkColumns()
        {
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Tabled", LayerType.Point, null);
            project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            layer.BeginSetValues(new[] { sales });
            for (int i = 0; i < 3; i++)
                layer.SetValue(layer.AddGeoObject(new[] { new Point(8500000 + 100000 * i, 50000000) }), sales.Index, 80 + 60 * i);
            layer.EndSetValues();
            // two regions, the first two shops lie in the west one
            Layer regions = project.NewLayer("Regions", LayerType.Polygon, null);
            project.LoadResource(regions);
            Column name = regions.InsertColumn("Name", LayerColumnType.String, -1, 10);
            regions.BeginSetValues(new[] { name });
            foreach (int x in new[] { 8400000, 8650000 })
                regions.SetValue(regions.AddGeoObject(new[] { new Point(x, 49900000), new Point(x + 250000, 49900000), new Point(x + 250000, 50100000), new Point(x, 50100000), new Point(x, 49900000) }), name.Index, x == 8400000 ? "West" : "East");
            regions.EndSetValues();
            Layout layout = project.NewLayout("Tabled map", null, new Size(21000, 29700), false);
            project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            layout.StartTransaction("TA_Map_AddLayer");
            MapLayer mapLayer = page.AddMap(new RECTANGLE(500, page.Section.Height - 500, page.Section.Width - 500, 500), null).ElementRoot.InsertLayer(layer, -1);
            layout.CommitTransaction();

            Form main = GuiComponentAccessor.Instance.MdiParent;
            object mapControl = main.GetType().GetProperty("MapControl", Any).GetValue(main);
            Delegate openTable = (Delegate)Field(mapControl, "OpenTable");
            Assert.NotNull(openTable);
            openTable.DynamicInvoke(new object[] { new[] { mapLayer } });
            Form table = TableOf(layer);
            object control = table.GetType().GetProperty("LayerTableControl", Any).GetValue(table);
            object sheet = Field(control, "_grid1").GetType().GetProperty("ActiveSheet").GetValue(Field(control, "_grid1"));
            Assert.Equal("200", Convert.ToString(sheet.GetType().GetMethod("GetValue", new[] { typeof(int), typeof(int) }).Invoke(sheet, new object[] { 2, sales.Index })));

            // the ribbon's "sort descending" sorts the open table by the active cell's column
            sheet.GetType().GetMethod("SetActiveCell", new[] { typeof(int), typeof(int) }).Invoke(sheet, new object[] { 0, sales.Index });
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            Action<string> ribbon = key => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { key, new object[0] });
            ribbon("DataSortDesc");
            Assert.Equal(new[] { 200, 140, 80 }, Enumerable.Range(0, 3).Select(i => Convert.ToInt32(layer.GetValue(i, sales.Index))));

            // a new column (the ribbon's new column opens the table's new-column dialog, its fields and buttons apart and whole)
            Answer(() => ribbon("TableNewColumn"),
                On("frmColumnProperties", f => { Workable.Assert(f); ((TextBox)Field(f, "tbTitle")).Text = "Plain"; ((Button)Field(f, "btnOK")).PerformClick(); }));
            Assert.NotNull(layer.Columns.GetFirstColumnWithName("Plain"));
            // the ribbon's table structure removes it again
            Answer(() => ribbon("TableStructure"),
                On("frmTableStructure", f =>
                {
                    ListBox list = (ListBox)Field(f, "lstColumns");
                    list.SelectedItem = list.Items.Cast<object>().Single(o => o.ToString() == "Plain");
                    ((Button)Field(f, "btnDeleteColumns")).PerformClick();
                    ((Button)Field(f, "btnOk")).PerformClick();
                }));
            Assert.Null(layer.Columns.GetFirstColumnWithName("Plain"));

            // a new column whose formula is built in the formula dialog
            Answer(() => ribbon("TableNewColumn"),
                On("frmColumnProperties", f => { ((TextBox)Field(f, "tbTitle")).Text = "Doubled"; ((Button)Field(f, "btnFormula")).PerformClick(); }),
                On("frmSetFormula", f =>
                {
                    ListView bricks = (ListView)Field(f, "listView1");
                    // each function's name and description show whole, side by side within the list
                    Assert.True(bricks.Columns[0].Width + bricks.Columns[1].Width <= bricks.ClientSize.Width - SystemInformation.VerticalScrollBarWidth);
                    foreach (ListViewItem i in bricks.Items)
                        for (int c = 0; c < 2; c++)
                            Assert.True(TextRenderer.MeasureText(i.SubItems[c].Text, bricks.Font).Width + 8 <= bricks.Columns[c].Width, i.SubItems[c].Text + " cut in " + bricks.Columns[c].Width + " px");
                    bricks.Items.Cast<ListViewItem>().Single(i => i.GetType().GetField("Type").GetValue(i).ToString() == "OP_TIMES").Selected = true;
                    ComboBox cb1 = (ComboBox)Field(f, "cb1"), cb2 = (ComboBox)Field(f, "cb2");
                    cb1.SelectedItem = cb1.Items.Cast<object>().Single(o => o.ToString() == "Sales");
                    cb2.SelectedItem = cb2.Items.Cast<object>().Single(o => (bool)o.GetType().GetField("NumericConstant").GetValue(o));
                }),
                On("frmGetNumericConstant", f => { f.GetType().GetProperty("NumericConstant").SetValue(f, "2"); ((Button)Field(f, "btnOK")).PerformClick(); }),
                On("frmSetFormula", f => { Assert.Equal("(" + Tools.ColumnIndexToCode(sales.Index) + " * 2)", f.GetType().GetProperty("Formula").GetValue(f)); ((Button)Field(f, "btnOK")).PerformClick(); }),
                On("frmColumnProperties", f => ((Button)Field(f, "btnOK")).PerformClick()));

            Column doubled = layer.Columns.GetFirstColumnWithName("Doubled");
            Assert.Equal(ColumnCalculationMode.Formula, doubled.CalculationMode);
            Assert.Equal(new[] { 400.0, 280.0, 160.0 }, Enumerable.Range(0, 3).Select(i => Convert.ToDouble(layer.GetValue(i, doubled.Index))));

            // the ribbon's "link column" takes each shop's region name into a new column
            Answer(() => ribbon("CalculationsLinkColumn"),
                On("frmLinkColumnExtended", f =>
                {
                    ((ComboBox)Field(f, "cbLayers")).SelectedItem = regions;
                    ComboBox columns = (ComboBox)Field(f, "cbColumns");
                    columns.SelectedItem = columns.Items.Cast<object>().Single(o => o.ToString().StartsWith("Name"));
                    ((TextBox)Field(f, "tbNewColName")).Text = "Region";
                    ((Button)Field(f, "btnOk")).PerformClick();
                }));
            Column region = layer.Columns.GetFirstColumnWithName("Region");
            Assert.True(region.IsLinkedIn);
            Assert.Equal(new[] { "East", "West", "West" }, Enumerable.Range(0, 3).Select(i => Convert.ToString(layer.GetValue(i, region.Index))));
        }

        // J13: a cell copied in the table and pasted onto another cell puts its value there only (the
        // program's own clipboard content, which the paste reads first, held the column name above it)
        [Fact]
        public void CellCopiedAndPasted_PutsItsValueIntoTheActiveCellOnly()
        {
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Pasted", LayerType.Point, null);
            project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            layer.BeginSetValues(new[] { sales });
            for (int i = 0; i < 3; i++)
                layer.SetValue(layer.AddGeoObject(new[] { new Point(8500000 + 100000 * i, 50000000) }), sales.Index, 100 * (i + 1));
            layer.EndSetValues();
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            object control = table.GetType().GetProperty("LayerTableControl", Any).GetValue(table);
            object sheet = Field(control, "_grid1").GetType().GetProperty("ActiveSheet").GetValue(Field(control, "_grid1"));
            MethodInfo activate = sheet.GetType().GetMethod("SetActiveCell", new[] { typeof(int), typeof(int) });

            activate.Invoke(sheet, new object[] { 0, sales.Index });
            control.GetType().GetMethod("ClipboardCopy", Type.EmptyTypes).Invoke(control, null);
            activate.Invoke(sheet, new object[] { 1, sales.Index });
            control.GetType().GetMethod("ClipboardPaste", Type.EmptyTypes).Invoke(control, null);

            Assert.Equal(new[] { 100, 100, 300 }, Enumerable.Range(0, 3).Select(i => Convert.ToInt32(layer.GetValue(i, sales.Index))));
            table.Close();
        }

        // J13: the table's keys: Shift+arrows choose a block, which is shown; Ctrl+C copies the block, Ctrl+V pastes it
        // onto another cell and Ctrl+Z undoes that on the layer (a layout window is open, whose text box menu has the
        // same shortcuts); none opens an editor, and Ctrl+V pastes when Mono has read Ctrl's release before the V; so
        // after an edit as before one
        [Fact]
        public void TableKeys_CopyTheBlockChosenWithShiftArrows_PasteAndUndo()
        {
            _started.NewProject();
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Keyed", LayerType.Point, null);
            project.LoadResource(layer);
            Column name = layer.InsertColumn("Name", LayerColumnType.String, -1, 10), value = layer.InsertColumn("Value", LayerColumnType.Integer, -1, 0);
            string[] names = { "Alpha", "Bravo", "Charlie", "Delta", "Echo" };
            layer.BeginSetValues(new[] { name, value });
            for (int i = 0; i < names.Length; i++)
            {
                int row = layer.AddGeoObject(new[] { new Point(8500000 + 100000 * i, 50000000) });
                layer.SetValue(row, name.Index, names[i]);
                layer.SetValue(row, value.Index, 10 * (i + 1));
            }
            layer.EndSetValues();
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            FarPoint.Win.Spread.FpSpread grid = GridOf(table);
            FarPoint.Win.Spread.SheetView sheet = grid.ActiveSheet;
            Func<string> values = () => string.Join(" ", Enumerable.Range(0, names.Length).Select(i => layer.GetValue(i, name.Index) + "," + layer.GetValue(i, value.Index)));

            foreach (bool edited in new[] { false, true })
            {
                if (edited)
                {
                    // after an edit, 77 typed into Echo's value and Return, as before one, with Ctrl held at the V (the
                    // grid's hidden editing box took the keys too, and its undo threw, which ended the program)
                    sheet.SetActiveCell(4, value.Index);
                    PostedInput.Key(grid, Keys.D7);
                    foreach (char c in "77") // their characters, which the grid hands on to the edit
                        typeof(Control).GetMethod("WndProc", Any).Invoke(grid, new object[] { Message.Create(grid.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) });
                    PostedInput.Key(grid, Keys.Return);
                    Assert.EndsWith("Echo,77", values());
                }
                string before = values();
                sheet.SetActiveCell(1, value.Index);
                PostedInput.Key(grid, Keys.Shift | Keys.Down);
                PostedInput.Key(grid, Keys.Shift | Keys.Left);
                Assert.True(new[] { 1, 2 }.All(r => sheet.IsSelected(r, name.Index) && sheet.IsSelected(r, value.Index)));
                PostedInput.Key(grid, Keys.Control | Keys.C);
                Assert.Equal("Name\tValue\r\nBravo\t20\r\nCharlie\t30\r\n", Clipboard.GetText());

                // Down leaves the block for Delta
                PostedInput.Key(grid, Keys.Down);
                PostedInput.Key(grid, Keys.Control | Keys.V, !edited);
                Assert.Equal("Alpha,10 Bravo,20 Charlie,30 Bravo,20 Charlie,30", values());
                Assert.False(grid.IsCurrentCellInEditMode);
                PostedInput.Key(grid, Keys.Control | Keys.Z);
                Assert.Equal(before, values());
            }
            table.Close();
        }

        // J13: Left and Right move the table's active cell one column (the grid moved it a second time)
        [Fact]
        public void TableKeys_LeftAndRight_MoveOneColumn()
        {
            Layer layer = _started.App.Project.NewLayer("Left right", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            layer.InsertColumn("Name", LayerColumnType.String, -1, 10);
            layer.InsertColumn("Value", LayerColumnType.Integer, -1, 0);
            layer.AddGeoObject(new[] { new Point(8500000, 50000000) });
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            FarPoint.Win.Spread.FpSpread grid = GridOf(table);
            grid.ActiveSheet.SetActiveCell(0, 3);
            PostedInput.Key(grid, Keys.Left);
            Assert.Equal(2, grid.ActiveSheet.ActiveColumnIndex);
            PostedInput.Key(grid, Keys.Right);
            Assert.Equal(3, grid.ActiveSheet.ActiveColumnIndex);
            table.Close();
        }

        // J13: a value typed into a cell is kept when Tab moves on to the next column (the grid stand-in ignored the value
        // that the move of the active cell commits, so the typed value was lost)
        [Fact]
        public void TableKeys_ValueTypedThenTab_IsKept()
        {
            Layer layer = _started.App.Project.NewLayer("Typed tab", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            Column value = layer.InsertColumn("Value", LayerColumnType.Integer, -1, 0);
            layer.InsertColumn("Other", LayerColumnType.Integer, -1, 0);
            layer.SetValue(layer.AddGeoObject(new[] { new Point(8500000, 50000000) }), value.Index, 45);
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            FarPoint.Win.Spread.FpSpread grid = GridOf(table);
            grid.ActiveSheet.SetActiveCell(0, value.Index);
            PostedInput.Key(grid, Keys.D8);
            Assert.True(grid.IsCurrentCellInEditMode);
            grid.EditingControl.Text = "8";
            PostedInput.Key(grid, Keys.Tab);
            Assert.Equal(value.Index + 1, grid.ActiveSheet.ActiveColumnIndex);
            Assert.Equal(8, Convert.ToInt32(layer.GetValue(0, value.Index)));
            table.Close();
        }

        // J14: a right click on a column header opens the table's context menu, whose Find Duplicates counts each
        // value's rows in a new column (Mono's grid raised no cell click for a header, so no menu opened)
        [Fact]
        public void RightClickOnAColumnHeader_OpensTheMenu_WhoseFindDuplicatesCountsTheValues()
        {
            Layer layer = _started.App.Project.NewLayer("Duplicates", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            Column name = Names(layer, "North", "South", "North");
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            FarPoint.Win.Spread.FpSpread grid = GridOf(table);
            ContextMenuStrip menu = HeaderMenu(grid, name.Index);
            Assert.True(menu != null && menu.Visible);
            menu.Items.Cast<ToolStripItem>().Single(i => i.Tag != null && (string)i.Tag.GetType().GetProperty("Key").GetValue(i.Tag) == "FindDuplicates").PerformClick();
            Column counts = layer.Columns[layer.Columns.Count - 1];
            Assert.Equal(new[] { 2, 1, 2 }, Enumerable.Range(0, 3).Select(i => Convert.ToInt32(layer.GetValue(i, counts.Index))));
            table.Close();
        }

        // J13: a row chosen by a click on its row header counts in the status bar's selected objects (the table selects
        // the row on the layer, and the status bar kept the count of before: 0 of 3)
        [Fact]
        public void RowChosenByItsHeader_CountsInTheStatusBar()
        {
            Layer layer = _started.App.Project.NewLayer("Status rows", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            Names(layer, "North", "South", "East");
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            FarPoint.Win.Spread.FpSpread grid = GridOf(table);
            string status = StatusAfterAClickOn(grid, grid.GetCellDisplayRectangle(-1, 1, false));
            Assert.Equal(1, layer.SelectedKeys.Length);
            Assert.Equal(Strings().Get("Statusbar_X_Of_Y_ObjectsSelected", 1, 3), status);
            table.Close();
        }

        // J13: a number column chosen by a click on its header shows its average, count and sum in the status bar (the
        // status bar kept the text of before, here the count of selected objects)
        [Fact]
        public void NumberColumnChosenByItsHeader_ShowsItsSumInTheStatusBar()
        {
            Column sales;
            Layer layer = ShownSalesLayer("Status sums", out sales);
            Form table = TableOf(layer);
            FarPoint.Win.Spread.FpSpread grid = GridOf(table);
            Assert.EndsWith(Strings().Get("StatusBarText_Sum") + ": 90", StatusAfterAClickOn(grid, grid.GetCellDisplayRectangle(sales.Index, -1, false)));
            table.Close();
        }

        // A shown point layer whose Sales column holds 10, 20 and 60
        private Layer ShownSalesLayer(string name, out Column sales)
        {
            Layer layer = _started.App.Project.NewLayer(name, LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            sales = layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            layer.BeginSetValues(new[] { sales });
            foreach (int value in new[] { 10, 20, 60 })
                layer.SetValue(layer.AddGeoObject(new[] { new Point(8500000, 50000000) }), sales.Index, value);
            layer.EndSetValues();
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            return layer;
        }

        // J13: Shift+Down pressed on at the table's last row keeps the sum of the chosen cells in the status bar (each
        // press past the end added the last row's value once more)
        [Fact]
        public void ShiftDownPastTheLastRow_KeepsTheSumInTheStatusBar()
        {
            Column sales;
            Layer layer = ShownSalesLayer("Status block", out sales);
            Form table = TableOf(layer);
            FarPoint.Win.Spread.FpSpread grid = GridOf(table);
            grid.ActiveSheet.SetActiveCell(1, sales.Index);
            PostedInput.Key(grid, Keys.Shift | Keys.Down);
            PostedInput.Key(grid, Keys.Shift | Keys.Down);
            Assert.EndsWith(Strings().Get("StatusBarText_Sum") + ": 80", StatusText());
            table.Close();
        }

        // a left click on the grid's header cell, as the user clicks it; then the status bar's text
        static string StatusAfterAClickOn(FarPoint.Win.Spread.FpSpread grid, Rectangle header)
        {
            Point middle = new Point(header.X + header.Width / 2, header.Y + header.Height / 2);
            System.Threading.Thread.Sleep(400);                          // the grid takes a click within 350 ms of its making for a double click
            PostedInput.Post(grid, 0x0201, middle, 1);                   // the left button's press and release on it
            PostedInput.Post(grid, 0x0202, middle);
            return StatusText();
        }

        // the status bar's text once the input posted before is handled
        static string StatusText()
        {
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            Infragistics.Win.UltraWinStatusBar.UltraStatusBar bar = (Infragistics.Win.UltraWinStatusBar.UltraStatusBar)Field(Field(gui, "_StatusBar"), "_usBar");
            return bar.Panels[0].Text;
        }

        static StringTable Strings()
        {
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            return (StringTable)gui.GetType().GetProperty("StringTable", Any | BindingFlags.Static).GetValue(null);
        }

        // J13: the formula dialog's IF picked after SUM offers its third argument a column, as it does picked first (the
        // slot kept SUM's list with its 'not used' entry chosen, so the formula read IF(TRUE(), D, ) and OK refused it)
        [Fact]
        public void FormulaDialog_IfPickedAfterSum_TakesAColumnForEachArgument()
        {
            Layer layer = _started.App.Project.NewLayer("Formula slots", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            layer.AddGeoObject(new[] { new Point(8500000, 50000000) });
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            Func<Form, string, ListViewItem> brick = (f, type) => ((ListView)Field(f, "listView1")).Items.Cast<ListViewItem>().Single(i => i.GetType().GetField("Type").GetValue(i).ToString() == type);
            string code = Tools.ColumnIndexToCode(sales.Index), formula = null;
            Answer(() => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "TableNewColumn", new object[0] }),
                On("frmColumnProperties", f => ((Button)Field(f, "btnFormula")).PerformClick()),
                On("frmSetFormula", f =>
                {
                    brick(f, "SUM").Selected = true;
                    brick(f, "SUM").Selected = false;
                    brick(f, "IF").Selected = true;
                    formula = (string)f.GetType().GetProperty("Formula").GetValue(f);
                    f.Close();
                }),
                On("frmColumnProperties", f => f.Close()));
            Assert.Equal("IF(TRUE(), " + code + ", " + code + ")", formula);
            table.Close();
        }

        // J13: a column renamed in the properties from the header's menu shows its new name in the table's header (the
        // backend reported a column's new name under the flag of a metadata change, so the table kept the old name)
        [Fact]
        public void ColumnRenamedThroughTheHeadersMenu_ShowsItsNewNameInTheHeader()
        {
            Layer layer = _started.App.Project.NewLayer("Renamed", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            layer.AddGeoObject(new[] { new Point(8500000, 50000000) });
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            FarPoint.Win.Spread.FpSpread grid = GridOf(table);
            ContextMenuStrip menu = HeaderMenu(grid, sales.Index);
            Answer(() => menu.Items.Cast<ToolStripItem>().Single(i => i.Tag != null && (string)i.Tag.GetType().GetProperty("Key").GetValue(i.Tag) == "Properties").PerformClick(),
                On("frmColumnProperties", f => { ((TextBox)Field(f, "tbTitle")).Text = "Turnover"; ((Button)Field(f, "btnOK")).PerformClick(); }));
            Assert.Equal("Turnover", sales.Name);
            Assert.StartsWith("Turnover (", grid.ActiveSheet.Columns[sales.Index].Label);
            table.Close();
        }

        // J13: the type lists of the ribbon's new column and of the table structure's new column name each type (the text
        // type's value has other names in the enum, e.g. User, so its entry showed the missing key 'LayerColumnType_User')
        [Fact]
        public void NewColumnDialogs_NameEveryTypeInTheirTypeList()
        {
            Layer layer = _started.App.Project.NewLayer("Typed", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            layer.AddGeoObject(new[] { new Point(8500000, 50000000) });
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            Action<string> ribbon = key => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { key, new object[0] });
            StringTable strings = (StringTable)gui.GetType().GetProperty("StringTable", Any | BindingFlags.Static).GetValue(null);
            string[] expected = new[] { "String", "Integer", "FloatingPoint" }.Select(t => strings.Get("LayerColumnType_" + t)).ToArray();
            Answer(() => ribbon("TableNewColumn"),
                On("frmColumnProperties", f => { Assert.Equal(expected, ((ComboBox)Field(f, "cbType")).Items.Cast<string>()); f.Close(); }));
            Answer(() => ribbon("TableStructure"),
                On("frmTableStructure", f => ((Button)Field(f, "btnNewColumn")).PerformClick()),
                On("frmGetNewColumn", f => { Assert.Equal(expected, ((ComboBox)Field(f, "cbType")).Items.Cast<string>()); f.Close(); }),
                On("frmTableStructure", f => f.Close()));
            table.Close();
        }

        // J13: the table structure's new column dialog leaves each box beside its label free (the labels, wider than the
        // room left of the boxes, lay over them: the length's value hidden, a click on its left part typed into the name)
        [Fact]
        public void NewColumnDialog_LabelsLieOverNoBox()
        {
            Layer layer = _started.App.Project.NewLayer("Labelled", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            layer.AddGeoObject(new[] { new Point(8500000, 50000000) });
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            Answer(() => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "TableStructure", new object[0] }),
                On("frmTableStructure", f => ((Button)Field(f, "btnNewColumn")).PerformClick()),
                On("frmGetNewColumn", f =>
                {
                    Control[] controls = f.Controls.Cast<Control>().ToArray();
                    foreach (Label label in controls.OfType<Label>())
                        Assert.Empty(controls.Where(c => !(c is Label) && c.Bounds.IntersectsWith(label.Bounds)).Select(c => label.Text + " over " + c.Text));
                    f.Close();
                }),
                On("frmTableStructure", f => f.Close()));
            table.Close();
        }

        // J14: Find Duplicates undone with the ribbon's undo takes its column out of the table again (the undo reports
        // the values it restores before the column it removes, and the table read that column: ArgumentOutOfRangeException)
        [Fact]
        public void FindDuplicatesUndone_TakesItsColumnOutOfTheTable()
        {
            Layer layer = _started.App.Project.NewLayer("Undone duplicates", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            Column name = Names(layer, "North", "South", "North");
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            object control = table.GetType().GetProperty("LayerTableControl", Any).GetValue(table);
            control.GetType().GetMethod("FindDuplicates").Invoke(control, new object[] { new[] { name } });
            Assert.Equal(4, layer.Columns.Count);

            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "EditUndo", new object[0] });
            Assert.Equal(3, layer.Columns.Count);
            Assert.Equal(3, GridOf(table).ActiveSheet.ColumnCount);
            table.Close();
        }

        // J14: the menu of a right-click on the corner header (no column) offers count columns: its
        // dialog opens on the first column
        [Fact]
        public void RightClickOnTheCornerHeader_CountColumnsOpensItsDialog()
        {
            Layer layer = _started.App.Project.NewLayer("Counted", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            layer.AddGeoObject(new[] { new Point(8500000, 50000000) });
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            FarPoint.Win.Spread.FpSpread grid = GridOf(table);
            Rectangle header = grid.GetCellDisplayRectangle(0, -1, false);
            // the right button's press in the corner, as the grid gets it
            typeof(Control).GetMethod("OnMouseDown", Any).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Right, 1, header.X / 2, header.Y + header.Height / 2, 0) });
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }

            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            ContextMenuStrip menu = (ContextMenuStrip)Field(Field(gui.GetType().GetProperty("ContextMenus", Any).GetValue(gui), "_CtxLayerTable"), "_popup");
            Assert.True(menu != null && menu.Visible);
            string column = null;
            Answer(() => menu.Items.Cast<ToolStripItem>().Single(i => i.Tag != null && (string)i.Tag.GetType().GetProperty("Key").GetValue(i.Tag) == "CreateCountCols").PerformClick(),
                On("frmCreateCountColumns", f => { column = ((ComboBox)Field(f, "cbSourceColumns")).Text; f.Close(); }));
            Assert.Equal(layer.Columns[0].Name, column);
            table.Close();
        }

        // J14: count columns with the dialog's name pattern left empty names each column after its value alone
        // (" #" was appended to the empty pattern: " North")
        [Fact]
        public void CountColumnsWithAnEmptyPattern_AreNamedAfterTheirValue()
        {
            Layer layer = _started.App.Project.NewLayer("Counted values", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            Column name = Names(layer, "North", "South", "North");
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form table = TableOf(layer);
            object control = table.GetType().GetProperty("LayerTableControl", Any).GetValue(table);
            Answer(() => control.GetType().GetMethod("CreateCountCols", Any).Invoke(control, new object[] { new[] { name } }),
                On("frmCreateCountColumns", f => { ((FarPoint.Win.Spread.SheetView)Field(f, "fpSpread1_Sheet1")).Cells[0, 0].Value = true; ((Button)Field(f, "btnOk")).PerformClick(); }));
            Assert.Equal("North", layer.Columns[name.Index + 1].Name);
            table.Close();
        }

        // J13: a link column given a condition in the link dialog sums only the linked objects it holds for: the region's
        // shops with more than 15 people, 30 and 20 of 30, 10, 20 (the condition was kept but not applied: 60)
        [Fact]
        public void LinkColumnWithACondition_SumsTheObjectsItHoldsFor()
        {
            Project project = _started.App.Project;
            Layer shops = project.NewLayer("Conditioned shops", LayerType.Point, null);
            project.LoadResource(shops);
            Column pop = shops.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            shops.BeginSetValues(new[] { pop });
            for (int i = 0; i < 3; i++)
                shops.SetValue(shops.AddGeoObject(new[] { new Point(8005000 + 10000 * i, 50005000) }), pop.Index, new[] { 30, 10, 20 }[i]);
            shops.EndSetValues();
            Layer region = project.NewLayer("Conditioned region", LayerType.Polygon, null);
            project.LoadResource(region);
            region.AddGeoObject(new[] { new Point(8000000, 50000000), new Point(8050000, 50000000), new Point(8050000, 50050000), new Point(8000000, 50050000), new Point(8000000, 50000000) });
            GuiComponentAccessor.Instance.SetResourceVisible(region, true);
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            Answer(() => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "CalculationsLinkColumn", new object[0] }),
                On("frmLinkColumnExtended", f =>
                {
                    ((ComboBox)Field(f, "cbLayers")).SelectedItem = shops;
                    ComboBox columns = (ComboBox)Field(f, "cbColumns");
                    columns.SelectedItem = columns.Items.Cast<object>().Single(o => o.ToString().StartsWith("Pop"));
                    ((TextBox)Field(f, "textBox1")).Text = Tools.ColumnIndexToCode(pop.Index) + " > 15";
                    ((TextBox)Field(f, "tbNewColName")).Text = "Big shops' people";
                    ((Button)Field(f, "btnOk")).PerformClick();
                }));
            Assert.Equal(50, Convert.ToInt32(region.GetValue(0, region.Columns.GetFirstColumnWithName("Big shops' people").Index)));
            TableOf(region).Close();
        }

        // J15: the table's statistics (ViewNumericLayerValues) lay their grid over the whole window, which sizes the
        // grid's columns as the window is sized (the grid kept its default size in the window's corner)
        [Fact]
        public void LayerStatistics_TheirGridFillsTheWindow()
        {
            Layer layer = _started.App.Project.NewLayer("Statistics", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            Answer(() => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "ViewNumericLayerValues", new object[0] }),
                On("frmStatistics", f => { Assert.Equal(f.ClientSize, ((Control)Field(f, "fpSpread1")).Size); f.Close(); }));
            TableOf(layer).Close();
        }

        // J32: the layout's size, centre and spacing tools clicked while a table window is active do nothing
        // (they read the active page of the layout control before checking there was one: a NullReferenceException)
        [Theory]
        [InlineData("FormatSizeBoth"), InlineData("FormatSizeHeight"), InlineData("FormatSizeWidth")]
        [InlineData("FormatCenterHorizontal"), InlineData("FormatCenterVertical"), InlineData("FormatArrangeVertical")]
        public void LayoutFormatTool_WhileATableWindowIsActive_DoesNothing(string key)
        {
            Layer layer = _started.App.Project.NewLayer("Formatted table", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            try { gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { key, new object[0] }); }
            finally { TableOf(layer).Close(); }
        }

        // J16: the table's design view, ticked or opened from the project explorer, takes the column groups
        // tool off, leaving it gives it back: the tool configures the active layer table, which a table in
        // design view has not (clicked there it ended in a NullReferenceException and Mono ended the main window)
        [Fact]
        public void TableDesignView_TakesTheColumnGroupsToolOff_UntilItIsLeft()
        {
            Layer layer = _started.App.Project.NewLayer("Designed table", LayerType.Point, null);
            _started.App.Project.LoadResource(layer);
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form main = GuiComponentAccessor.Instance.MdiParent;
            var tools = ((Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)main.GetType().GetProperty("UltraToolbar", Any).GetValue(main)).Tools;
            var design = (Infragistics.Win.UltraWinToolbars.StateButtonTool)tools["DataTableDesign"];
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            // the state button's click: it is ticked or unticked, then dispatched
            Action<bool> click = on => { design.Checked = on; gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "DataTableDesign", new object[0] }); };
            try
            {
                Assert.True(tools["TableConfigureGroups"].SharedProps.Enabled);
                click(true);
                Assert.Null(GuiComponentAccessor.Instance.ActivatedLayerTable);
                Assert.False(tools["TableConfigureGroups"].SharedProps.Enabled);
                click(false);
                Assert.Same(layer, GuiComponentAccessor.Instance.ActivatedLayerTable);
                Assert.True(tools["TableConfigureGroups"].SharedProps.Enabled);
                TableOf(layer).Close();
                gui.GetType().GetMethod("Handle_ProjectExplorer_OpenResourcesInDesign", Any).Invoke(gui, new object[] { new object[] { new[] { layer.Key } } });
                Assert.True(design.Checked);
                Assert.False(tools["TableConfigureGroups"].SharedProps.Enabled);
            }
            finally { TableOf(layer).Close(); }
        }

        // J13: a table window closed by its close box takes its tab out of the strip of window tabs
        [Fact]
        public void TableWindowClosedByItsCloseBox_TakesItsTabAlong()
        {
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Closed table", LayerType.Point, null);
            project.LoadResource(layer);
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Form main = GuiComponentAccessor.Instance.MdiParent;
            Form table = TableOf(layer);
            UltraTabControl strip = (UltraTabControl)Field(main, "OpenDocumentsTabControl");
            Assert.Contains(strip.Tabs.Cast<UltraTab>(), t => t.Key == layer.Key);
            table.Close();
            Assert.DoesNotContain(strip.Tabs.Cast<UltraTab>(), t => t.Key == layer.Key);
        }

        // J13/J26: a table window closed again gives the map's layer list back the map of the layout
        // window that is active again (Mono raises no MdiChildActivate for it)
        [Fact]
        public void TableWindowClosed_TheLayerListShowsTheLayoutsMapAgain()
        {
            _started.NewProject();
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Listed", LayerType.Point, null);
            project.LoadResource(layer);
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.WorkLayer = map.InsertSorted(layer);
            Form main = GuiComponentAccessor.Instance.MdiParent;
            object mapControl = main.GetType().GetProperty("MapControl", Any).GetValue(main);
            GuiComponentAccessor.Instance.SetResourceVisible(layer, true);
            Assert.Null(mapControl.GetType().GetProperty("Map").GetValue(mapControl));
            main.MdiChildren.Single(f => f.GetType().Name == "frmLayer").Close();
            Assert.Same(map, mapControl.GetType().GetProperty("Map").GetValue(mapControl));
        }

        // a right click on the column's header, as the user opens the table's context menu: that menu
        ContextMenuStrip HeaderMenu(FarPoint.Win.Spread.FpSpread grid, int column)
        {
            Rectangle header = grid.GetCellDisplayRectangle(column, -1, false);
            Point p = new Point(header.X + header.Width / 2, header.Y + header.Height / 2);
            PostedInput.Post(grid, 0x0204, p); // WM_RBUTTONDOWN
            PostedInput.Post(grid, 0x0205, p); // WM_RBUTTONUP
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            return (ContextMenuStrip)Field(Field(gui.GetType().GetProperty("ContextMenus", Any).GetValue(gui), "_CtxLayerTable"), "_popup");
        }

        // a text column "Name" with one point object per name
        static Column Names(Layer layer, params string[] names)
        {
            Column name = layer.InsertColumn("Name", LayerColumnType.String, -1, 10);
            layer.BeginSetValues(new[] { name });
            foreach (string n in names)
                layer.SetValue(layer.AddGeoObject(new[] { new Point(8500000, 50000000) }), name.Index, n);
            layer.EndSetValues();
            return name;
        }
    }
}
