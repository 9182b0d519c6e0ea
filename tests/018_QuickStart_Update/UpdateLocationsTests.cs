using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.QuickStart
{
    /// <summary>
    /// The quick-start task "update locations" as QuickStartManager starts it: its dialog is given
    /// the source file as its data source selector opens it, and its OK is run.
    /// </summary>
    [Collection("Started program")]
    public class UpdateLocationsTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly Assembly Module = typeof(SymeLor.GeoMarketing.QuickStart.QuickStartApi).Assembly;

        readonly StartedProgram _started;
        readonly Project _project;
        bool _backup;
        bool _add;

        public UpdateLocationsTests(StartedProgram started)
        {
            _started = started;
            _project = started.App.NewProject(Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
        }

        public void Dispose()
        {
            _started.NewProject();
        }

        static object Field(object o, string name)
        {
            FieldInfo field = o.GetType().GetField(name, Any);
            return field != null ? field.GetValue(o) : o.GetType().GetProperty(name, Any).GetValue(o, null);
        }

        static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(o, args);
        }

        // The point layer Shops: ids "1", "2", "3", names "Old1", ...
        Layer Shops(out Column name)
        {
            Layer shops = _project.NewLayer("Shops", LayerType.Point, null);
            _project.LoadResource(shops);
            name = shops.InsertColumn("Name", LayerColumnType.String, -1, 20);
            shops.BeginSetValues(new[] { shops.IdColumn, name });
            for (int i = 0; i < 3; i++)
            {
                int index = shops.AddGeoObject(new[] { new Point(8000000 + 10000 * i, 50000000) });
                shops.SetValue(index, shops.IdColumnIndex, (i + 1).ToString());
                shops.SetValue(index, name.Index, "Old" + (i + 1));
            }
            shops.EndSetValues();
            return shops;
        }

        // Runs the task on the source text (columns Id;Name;Long;Lat) updating the layer; fix is
        // handed the error fixing control after OK. Returns the result panel's text.
        string UpdateLocations(Layer shops, string source, Action<object> fix)
        {
            string file = Path.Combine(_started.Dir, "Shops.csv");
            File.WriteAllText(file, source);

            // In the dialog the task shows: the file is opened as the data source selector opens
            // it, the position parameters dialog (its button) is given the coordinate columns, OK
            // is run and the dialog closed; any other dialog is noted and closed.
            List<string> dialogs = new List<string>();
            Exception failed = null;
            string step = "source";
            string result = null;
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                if (form.GetType().Name == "frmPositionParameters" && step == "position")
                {
                    step = "update";
                    ((RadioButton)Field(form, "rbCoordinateMode")).Checked = true;
                    ((ComboBox)Field(form, "cmbLong")).SelectedIndex = 2;
                    ((ComboBox)Field(form, "cmbLat")).SelectedIndex = 3;
                    form.BeginInvoke(new Action(((Button)Field(form, "btnAccept")).PerformClick));
                    return;
                }
                if (form.GetType().Name != "frmTaskUpdateLocations")
                {
                    dialogs.Add(form.GetType().Name + ": " + form.Text);
                    form.Close();
                    return;
                }
                if (step == "position" || step == "done")
                    return;
                try
                {
                    if (step == "source")
                    {
                        step = "position";
                        Call(Field(form, "dataSourceSelector1"), "InitFrom", file);
                        Workable.Assert(form);
                        // the update target and match columns preselected: the point layer, the
                        // source's first column
                        Assert.Equal(shops.Key, ((Layer)Field(((ComboBox)Field(form, "cmbTargetLayer")).SelectedItem, "Layer")).Key);
                        Assert.Equal("Id", Field(((ComboBox)Field(form, "cmbMatchColumnSource")).SelectedItem, "SourceColumnName"));
                        form.BeginInvoke(new Action(((Button)Field(form, "btnChangePositionParameters_Update")).PerformClick));
                        return;
                    }
                    step = "done";
                    ((CheckBox)Field(form, "chkCreateBackupLayer")).Checked = _backup;
                    ((CheckBox)Field(form, "chkRepositionLocatins")).Checked = true;
                    if (_add)
                    {
                        // "add locations", with the ids made by the task
                        ((RadioButton)Field(form, "rbAddLocations")).Checked = true;
                        Assert.Equal("Auto", Field(Field(form, "_frmIdMatching"), "IdCreationType").ToString());
                    }
                    ((Button)Field(form, "btnOK")).PerformClick();
                    Assert.True((bool)Field(form, "_importFinish"), string.Join("; ", dialogs));
                    result = ((Label)Field(Field(Field(form, "_panelManager"), "ResultDisplayControl"), "lblResult")).Text;
                    if (fix != null)
                    {
                        // the result panel's "error details"
                        Call(form, "Handle_ResultDisplayControl_ShowErrorDetailsClicked", form, EventArgs.Empty);
                        fix(Field(Field(form, "_panelManager"), "FixImportErrorsControl"));
                    }
                }
                catch (Exception ex)
                {
                    failed = ex;
                }
                step = "done";
                form.DialogResult = DialogResult.OK;
            };
            answer.Start();
            try
            {
                Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartManager").GetMethod("ExecTask_UpdateLocations").Invoke(null, null);
            }
            finally
            {
                answer.Dispose();
            }
            if (failed != null)
                throw new Exception("in the dialog", failed);
            Assert.Empty(dialogs);
            return result;
        }

        // Object values by id
        static Dictionary<string, object> ById(Layer layer, int column)
        {
            return Enumerable.Range(0, layer.ObjectCount).ToDictionary(i => layer.GetValue(i, layer.IdColumnIndex).ToString(), i => column < 0 ? layer.GetGeoObjectCoordinates(i)[0][0] : layer.GetValue(i, column));
        }

        // J64: the objects found in the source by their id get its values and positions; the one
        // the source no longer has is removed, and leaves the average of a number column (J18's
        // column step) to the objects kept. The result panel counts the updated rows as placed.
        [Fact]
        public void UpdateLocations_UpdatesMatchedObjectsAndRemovesTheOthers()
        {
            Column name;
            Layer shops = Shops(out name);
            Column sales = shops.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            for (int i = 0; i < 3; i++)
                shops.SetValue(i, sales.Index, 10 * (i + 1));
            string result = UpdateLocations(shops, "Id;Name;Long;Lat\r\n2;Second;9.5;50.5\r\n1;First;9.25;50.25\r\n", null);
            // the panel counts both updated rows as placed and none as an error
            Assert.Equal(Module.GetType("SymeLor.GeoMarketing.QuickStart.QuickStartTools").GetMethod("GetLocalString").Invoke(null, new object[] { "ResultDisplayControl_Result_Coordinates", new object[] { 2, 0 } }), result);
            Assert.Equal(15m, sales.Average);
            Dictionary<string, object> names = ById(shops, name.Index);
            Assert.Equal(new[] { "1", "2" }, names.Keys.OrderBy(k => k));
            Assert.Equal("First", names["1"]);
            Assert.Equal("Second", names["2"]);
            // moved to the source's coordinates (millionths of a degree)
            Assert.Equal(new Point(9250000, 50250000), ById(shops, -1)["1"]);
        }

        // J64: with "create backup layer" ticked (its default) and no layer export licensed, the
        // update is made without a backup and without an error window.
        [Fact]
        public void UpdateLocations_BackupTickedWithNoExportFormat_UpdatesWithoutAnError()
        {
            Column name;
            Layer shops = Shops(out name);
            _backup = true;
            ModalDialogs.Answer(() => UpdateLocations(shops, "Id;Name;Long;Lat\r\n1;First;9.25;50.25\r\n", null), new Dictionary<string, Action<Form>>());
            Assert.Equal("First", ById(shops, name.Index)["1"]);
        }

        // The task leaves its source file free: saved again with edited values (as from a
        // spreadsheet), the file is updated from once more.
        [Fact]
        public void UpdateLocations_SourceSavedAgainAfterAnUpdateUpdatesAgain()
        {
            Column name;
            Layer shops = Shops(out name);
            UpdateLocations(shops, "Id;Name;Long;Lat\r\n1;First;9.25;50.25\r\n", null);
            UpdateLocations(shops, "Id;Name;Long;Lat\r\n1;Edited;9.25;50.25\r\n", null);
            Assert.Equal("Edited", ById(shops, name.Index)["1"]);
        }

        // Locations added with automatic ids are numbered on from the objects already there, whose
        // ids stay as they were.
        [Fact]
        public void UpdateLocations_AddedWithAutomaticIdsLeaveTheOldIds()
        {
            Column name;
            Layer shops = Shops(out name);
            for (int i = 0; i < 3; i++)
                shops.SetValue(i, shops.IdColumnIndex, (11 + i).ToString());
            _add = true;
            UpdateLocations(shops, "Id;Name;Long;Lat\r\n7;Fourth;9.25;50.25\r\n", null);
            Dictionary<string, object> names = ById(shops, name.Index);
            Assert.Equal(new[] { "11", "12", "13", "4" }, names.Keys);
            Assert.Equal("Old1", names["11"]);
            Assert.Equal("Fourth", names["4"]);
        }

        // A row whose coordinates cannot be read is listed in the error fixing panel; corrected
        // there, "import all" updates its object and empties the list.
        [Fact]
        public void UpdateLocations_RowCorrectedInTheErrorListIsImported()
        {
            Column name;
            Layer shops = Shops(out name);
            UpdateLocations(shops, "Id;Name;Long;Lat\r\n1;First;9.25;50.25\r\n2;Second;east;50.5\r\n3;Third;9.75;50.75\r\n", fixing =>
            {
                FarPoint.Win.Spread.SheetView view = (FarPoint.Win.Spread.SheetView)Field(fixing, "fpSpreadImportFailures_Sheet1");
                Assert.Equal(1, view.Rows.Count);
                // the grid starts with the coordinates
                Assert.Equal("east", view.Cells[0, 0].Text);
                view.Cells[0, 0].Text = "9.5";
                Call(Field(fixing, "btnImportAll"), "PerformClick");
                Assert.Equal(0, view.Rows.Count);
            });
            Dictionary<string, object> names = ById(shops, name.Index);
            Assert.Equal("Second", names["2"]);
            Assert.Equal(new Point(9500000, 50500000), ById(shops, -1)["2"]);
        }

        // The error list sorted by its Id column (a double click on the header), the row then
        // deleted is the one taken from the run's failures; the other one stays there.
        [Fact]
        public void UpdateLocations_RowDeletedFromTheSortedErrorList_LeavesTheOtherFailure()
        {
            Column name;
            Layer shops = Shops(out name);
            UpdateLocations(shops, "Id;Name;Long;Lat\r\n3;Third;east;50.75\r\n1;First;west;50.25\r\n", fixing =>
            {
                FarPoint.Win.Spread.SheetView view = (FarPoint.Win.Spread.SheetView)Field(fixing, "fpSpreadImportFailures_Sheet1");
                Call(fixing, "Handle_fpSpreadImportFailures_CellDoubleClick", view, new FarPoint.Win.Spread.CellClickEventArgs(null, 0, 2, 0, 0, MouseButtons.Left, true, false));
                Assert.Equal("1", view.Cells[0, 2].Text);
                Call(Field(fixing, "btnDelete"), "PerformClick");
                Assert.Equal("3", view.Cells[0, 2].Text);
                System.Data.DataTable failures = ((System.Data.DataSet)Field(Field(Field(fixing, "_importSettings"), "DataHandler"), "ImportFailures")).Tables[0];
                // the failures start with the coordinates, then the source's columns
                Assert.Equal(new[] { "3" }, failures.Rows.Cast<System.Data.DataRow>().Select(r => r[2].ToString()));
            });
        }
    }
}
