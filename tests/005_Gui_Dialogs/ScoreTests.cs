/*
 * Tests the score and index dialogs by building small polygon layers in the current project,
 * putting them on the active map and starting a tool through the GUI manager's toolbar handler.
 * Since that handler blocks while the modal dialog is open, a Windows Forms timer ticks on the UI
 * thread, finds the topmost visible modal form and works it through private fields and handlers
 * reached by reflection. The Field helper is shared by all the tests. The tests check the weight
 * mirroring between the two weight columns, the computed score values and whether refused choices
 * keep the dialog open.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J49 score: the CalculateScore tool opens frmScore for the active layer table; the checked
    /// columns with their weights become a score column of standardised values.
    /// </summary>
    [Collection("Started program")]
    public class ScoreTests
    {
        /// <summary>
        /// Static is left out here and added at each lookup of GuiManager's Instance property.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public ScoreTests(StartedProgram started)
        {
            _started = started;
            // xUnit builds a new instance for each test case, so this call runs before every test;
            // the tests then take the project from _started.App.Project.
            started.NewProject();
        }

        /// <summary>
        /// Walks up from the runtime type because GetField does not return private fields declared
        /// on a base class; if no type declares the name, t becomes null and the loop throws.
        /// </summary>
        static object Field(object o, string name)
        {
            Type t = o.GetType();
            while (t.GetField(name, Any) == null) t = t.BaseType;
            return t.GetField(name, Any).GetValue(o);
        }

        // A weight typed into the signed column is mirrored into the slider column (each column's
        // CellChanged sets the other); A weighted 1 and B weighted 3 give 0.25 and 0.75 of the
        // shifted z-values.
        [Fact]
        public void CalculateScore_OnTheLayerTable_WritesTheWeightedStandardisedScore()
        {
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Scored", LayerType.Polygon, null);
            project.LoadResource(layer);
            Column a = layer.InsertColumn("A", LayerColumnType.Integer, -1, 0);
            Column b = layer.InsertColumn("B", LayerColumnType.Integer, -1, 0);
            // Both columns are named up front, and EndSetValues below closes the batch after all
            // four objects have their values.
            layer.BeginSetValues(new[] { a, b });
            for (int i = 0; i < 4; i++)
            {
                // Four closed squares, 10000 units wide, lie side by side along x: i = 2 starts at
                // x = 8020000.
                int x = 8000000 + 10000 * i, y = 50000000;
                int index = layer.AddGeoObject(new[] { new Point(x, y), new Point(x + 10000, y), new Point(x + 10000, y + 10000), new Point(x, y + 10000), new Point(x, y) });
                // A gets 10, 20, 30, 40 and B gets 100, 70, 40, 10, so the two columns run in
                // opposite directions.
                layer.SetValue(index, a.Index, 10 * (i + 1));
                layer.SetValue(index, b.Index, 100 - 30 * i);
            }
            layer.EndSetValues();
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            // The layer is inserted inside a layout transaction, as the map's own add-layer step
            // does.
            map.Layout.StartTransaction("TA_Map_AddLayer");
            MapLayer mapLayer = map.ElementRoot.InsertLayer(layer, -1);
            map.Layout.CommitTransaction();
            Form main = GuiComponentAccessor.Instance.MdiParent;
            ((Delegate)Field(main.GetType().GetProperty("MapControl", Any).GetValue(main), "OpenTable")).DynamicInvoke(new object[] { new[] { mapLayer } });
            Assert.Equal(layer, GuiComponentAccessor.Instance.ActivatedLayerTable);

            object mirrored = null;
            string scoreName = null;
            bool answered = false;
            // The timer's ticks run inside the modal dialog's message loop, which lets this thread
            // answer a dialog that the call below waits on.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                // Any other modal form, and frmScore once answered, is closed so that
                // Handle_Toolbar_Click can return instead of hanging the test.
                if (answered || form.GetType().Name != "frmScore")
                {
                    form.Close();
                    return;
                }
                answered = true;
                FarPoint.Win.Spread.SheetView sheet = (FarPoint.Win.Spread.SheetView)Field(form, "fpSpread1_Sheet1");
                // Column 1 holds the Column object; Single throws unless exactly one row shows
                // that column.
                int rowA = Enumerable.Range(0, sheet.RowCount).Single(r => ((Column)sheet.Cells[r, 1].Value).Name == "A");
                int rowB = Enumerable.Range(0, sheet.RowCount).Single(r => ((Column)sheet.Cells[r, 1].Value).Name == "B");
                // the user clicks the check boxes of A and B
                object spread = Field(form, "fpSpread1");
                foreach (int row in new[] { rowA, rowB })
                    spread.GetType().GetMethod("Handle_CellMouseClick", Any).Invoke(spread, new object[] { spread, new DataGridViewCellMouseEventArgs(0, row, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)) });
                // Weight 3 goes into column 3, and column 2 is read straight away to see the
                // mirrored value.
                sheet.Cells[rowB, 3].Value = 3;
                mirrored = sheet.Cells[rowB, 2].Value;
                scoreName = ((TextBox)Field(form, "tbColName")).Text;
                // BeginInvoke runs the click after this tick returns, so the dialog closes from
                // its own message loop.
                form.BeginInvoke((Action)((Button)Field(form, "btnOK")).PerformClick);
            };
            timer.Start();
            try
            {
                object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
                gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "CalculateScore", new object[0] });
            }
            finally
            {
                timer.Dispose();
            }

            Assert.True(answered);
            Assert.Equal(3, mirrored);
            Column score = layer.Columns.GetFirstColumnWithName(scoreName);
            // The expected values fit sample standard deviation z-values, shifted so each column's
            // smallest value is 0: A's shifted z-values are 0, 0.775, 1.549, 2.324 and B's run in
            // reverse, so row 0 gives 0.25 × 0 + 0.75 × 2.324 = 1.7428 and row 3 gives 0.25 ×
            // 2.324 = 0.5809.
            double[] expected = { 1.7428, 1.3555, 0.9682, 0.5809 };
            for (int i = 0; i < 4; i++)
                Assert.Equal(expected[i], Convert.ToDouble(layer.GetValue(i, score.Index)), 3);
        }

        // J49: a weight typed into the signed column comes from the grid as the text typed; it is
        // taken as that number and mirrored into the slider column (its cast to int failed, and OK
        // then ended in an error window and no score).
        [Fact]
        public void AWeightTypedIntoTheSignedColumn_IsTakenAsANumber()
        {
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Typed", LayerType.Polygon, null);
            project.LoadResource(layer);
            layer.InsertColumn("A", LayerColumnType.Integer, -1, 0);
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.Layout.StartTransaction("TA_Map_AddLayer");
            // The layer is made the map's work layer, which the dialog's Initialize reads.
            map.WorkLayer = map.ElementRoot.InsertLayer(layer, -1);
            map.Layout.CommitTransaction();
            using (Form form = (Form)Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmScore", true)))
            {
                form.GetType().GetMethod("Initialize").Invoke(form, null);
                form.Show();
                Application.DoEvents();
                FarPoint.Win.Spread.SheetView sheet = (FarPoint.Win.Spread.SheetView)Field(form, "fpSpread1_Sheet1");
                int row = Enumerable.Range(0, sheet.RowCount).Single(r => ((Column)sheet.Cells[r, 1].Value).Name == "A");
                // "3" typed into the cell and committed, as the grid's edit hands it over
                object spread = Field(form, "fpSpread1");
                // The event carries column 3 and the string "3", as the grid's edit passes a
                // committed value.
                spread.GetType().GetMethod("Handle_CellValuePushed", Any).Invoke(spread, new object[] { spread, new DataGridViewCellValueEventArgs(3, row) { Value = "3" } });

                // Both cells must hold boxed int 3; a string "3" left in either cell would fail
                // the comparison.
                Assert.Equal(new object[] { 3, 3 }, new[] { sheet.Cells[row, 2].Value, sheet.Cells[row, 3].Value });
            }
        }

        // J49: a choice the formula cannot take (an index of a column on itself, a score written
        // into one of its own columns) is refused with an error and the dialog stays open for
        // another choice (OK carried a DialogResult, and Mono closes a modal form as soon as one
        // is set: the dialog was gone before the click could keep it open).
        [Theory]
        [InlineData("CalculateIndex")]
        [InlineData("CalculateScore")]
        public void ARefusedChoice_LeavesTheDialogOpen(string tool)
        {
            Project project = _started.App.Project;
            Layer layer = project.NewLayer("Refused", LayerType.Polygon, null);
            project.LoadResource(layer);
            Column a = layer.InsertColumn("A", LayerColumnType.Integer, -1, 0);
            // A single closed triangle with A = 1 is enough for the dialogs to list column A.
            layer.SetValue(layer.AddGeoObject(new[] { new Point(8000000, 50000000), new Point(8010000, 50000000), new Point(8010000, 50010000), new Point(8000000, 50000000) }), a.Index, 1);
            Map map = GuiComponentAccessor.Instance.ActivatedMap;
            map.Layout.StartTransaction("TA_Map_AddLayer");
            map.WorkLayer = map.ElementRoot.InsertLayer(layer, -1);
            map.Layout.CommitTransaction();

            // shown counts every tick that finds a dialog other than a message box; only its first
            // such tick fills in the choice and presses OK.
            int errors = 0, shown = 0;
            bool openAfterTheErrors = false;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                if (form.GetType().Name == "MessageBoxForm")
                {
                    errors++;
                    form.Close();
                }
                else if (shown++ == 0)
                {
                    // Only the combo boxes the opened form declares are set; each is set to A, so
                    // the index uses A on itself and the score writes into A.
                    foreach (string box in new[] { "cbBaseColumn", "cbDataColumn", "cbTarget" })
                    {
                        FieldInfo f = form.GetType().GetField(box, Any);
                        if (f != null)
                            ((ComboBox)f.GetValue(form)).SelectedItem = ((ComboBox)f.GetValue(form)).Items.Cast<object>().Single(o => o.ToString() == "A");
                    }
                    // Only the score dialog has the grid; checking A there makes the target one of
                    // the score's own columns.
                    if (tool == "CalculateScore")
                    {
                        FarPoint.Win.Spread.SheetView sheet = (FarPoint.Win.Spread.SheetView)Field(form, "fpSpread1_Sheet1");
                        int row = Enumerable.Range(0, sheet.RowCount).Single(r => ((Column)sheet.Cells[r, 1].Value).Name == "A");
                        object spread = Field(form, "fpSpread1");
                        spread.GetType().GetMethod("Handle_CellMouseClick", Any).Invoke(spread, new object[] { spread, new DataGridViewCellMouseEventArgs(0, row, 1, 1, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)) });
                    }
                    form.BeginInvoke((Action)((Button)Field(form, "btnOK")).PerformClick);
                }
                else if (errors > 0)
                {
                    // A tick that still finds the dialog after an error box shows that the refusal
                    // kept it open; closing it ends the toolbar call.
                    openAfterTheErrors = true;
                    form.Close();
                }
            };
            timer.Start();
            try
            {
                object gui = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
                gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { tool, new object[0] });
            }
            finally
            {
                timer.Dispose();
            }

            Assert.Equal(2, errors);
            Assert.True(openAfterTheErrors);
        }
    }
}
