using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using System.Windows.Forms;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The wizard jobs as the ribbon starts them: J8 import (DynamicImportWizard and its handler),
    /// J18 shading, J41 circles, J35 export, J37 web application export, each driven through its own
    /// steps and handler.
    /// </summary>
    [Collection("Started program")]
    public class WizardJobTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly Gui = typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly;
        readonly StartedProgram _started;

        public WizardJobTests(StartedProgram started)
        {
            _started = started;
            if (started.App.Project == null)
                started.App.NewProject(Path.Combine(started.Dir, "wizards.rgx"));
        }

        static object Field(object o, string name)
        {
            Type t = o.GetType();
            while (t.GetField(name, Any) == null) t = t.BaseType;
            return t.GetField(name, Any).GetValue(o);
        }
        static object Call(object o, string name, params object[] args) { return o.GetType().GetMethod(name, Any).Invoke(o, args); }

        // A point layer of three shops with their sales.
        Layer Shops(string name)
        {
            Project project = _started.App.Project;
            Layer layer = project.NewLayer(name, LayerType.Point, null);
            project.LoadResource(layer);
            Column sales = layer.InsertColumn("Sales", LayerColumnType.Integer, -1, 0);
            layer.BeginSetValues(new[] { sales });
            for (int i = 0; i < 3; i++)
                layer.SetValue(layer.AddGeoObject(new[] { new Point(8500000 + 100000 * i, 50000000 + 50000 * i) }), sales.Index, 80 + 60 * i);
            layer.EndSetValues();
            return layer;
        }

        static Control Find(Control root, string name)
        {
            foreach (Control c in root.Controls)
            {
                if (c.Name == name) return c;
                Control found = Find(c, name);
                if (found != null) return found;
            }
            return null;
        }

        static void Pump()
        {
            for (int i = 0; i < 20; i++) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(15); }
        }

        // Next as the user clicks it once the wizard's background import has caught up; workable: the
        // step and its worker as shown have every control inside, uncovered and readable.
        static string Next(System.Windows.Forms.Form wizard, bool workable = false)
        {
            if (workable)
                Workable.Assert((Control)Field(wizard, "panelStep"));
            object handler = Field(wizard, wizard.GetType().Name == "DynamicImportWizard" ? "_DataHandler" : "_TransferHandler");
            for (int i = 0; i < 100 && (i < 5 || (bool)handler.GetType().GetProperty("ImportInProgress").GetValue(handler)); i++)
                Pump();
            ((Button)Field(wizard, "next")).PerformClick();
            Pump();
            return Steps(wizard);
        }

        static string Steps(System.Windows.Forms.Form wizard)
        {
            return wizard.GetType().BaseType.GetProperty("CurrentStep").GetValue(wizard).GetType().Name;
        }

        // Issue 184, find 71: the import errors saved as text over a file chosen again (the save
        // dialog asked to overwrite it) replace its content (they were appended to it).
        [Fact]
        public void ImportErrorsSavedOverATextFile_ReplaceItsContent()
        {
            System.Data.DataSet errors = new System.Data.DataSet();
            errors.Tables.Add().Columns.Add("Row");
            errors.Tables[0].Columns.Add("Name");
            PairOf<object[]>[] rows = { new PairOf<object[]>(new object[] { 1, "Alpha" }, new object[] { "", "" }) };
            string file = Path.Combine(_started.Dir, "errors.txt");
            MethodInfo export = Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.ErrorWriter", true).GetMethod("Export");

            export.Invoke(null, new object[] { file, errors, 1, rows });
            export.Invoke(null, new object[] { file, errors, 1, rows });

            Assert.Equal(new[] { "Name", "Alpha" }, File.ReadAllLines(file));
        }

        // J8: the import wizard as FileImport opens it (no background project installed) imports a CSV
        // file with longitude and latitude columns as a new point layer with all its columns.
        [Fact]
        public void ImportWizard_ImportsACsvFileAsAPointLayer()
        {
            string csv = Path.Combine(_started.Dir, "Imported.csv");
            File.WriteAllLines(csv, new[] { "Name;Lon;Lat;Sales", "North;8.5;50.1;120", "South;8.6;49.9;80", "East;8.8;50.0;200" });
            int before = _started.App.Project.Layers.Count;
            using (Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.DynamicImportWizard", true), true))
            {
                wizard.Show(_started.App.Gui.MdiParent);
                Pump();
                ((RadioButton)Find(wizard, "rbFile")).Checked = true;
                Find(wizard, "tbFileName").Text = csv;                   // as the file dialog writes it
                Assert.Equal("ImportAction", Next(wizard));              // a new point layer is preselected
                Assert.Equal("GeocodeAction", Next(wizard));
                ((RadioButton)Find(wizard, "rbGeoData")).Checked = true;
                ((ComboBox)Find(wizard, "cbGeoStartX")).SelectedItem = "Lon";
                ((ComboBox)Find(wizard, "cbGeoStartY")).SelectedItem = "Lat";
                Assert.Equal("GetDataColumns", Next(wizard));
                Control spread = Find(wizard, "fpSpread1");
                object sheet = spread.GetType().GetProperty("ActiveSheet").GetValue(spread);
                if (!true.Equals(sheet.GetType().GetMethod("GetValue", new[] { typeof(int), typeof(int) }).Invoke(sheet, new object[] { 1, 0 })))
                    spread.GetType().GetMethod("Handle_CellMouseClick", Any).Invoke(spread, new object[] { null, new DataGridViewCellMouseEventArgs(0, 1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });   // tick Rating
                Assert.Equal("DynamicImportFinished", Next(wizard));      // no errors: the error step passes on
                ((Button)Field(wizard, "next")).PerformClick();         // Finish writes the layer
            }
            Assert.Equal(before + 1, _started.App.Project.Layers.Count);
            Layer layer = _started.App.Project.SearchLayer("Imported.csv");
            _started.App.Project.LoadResource(layer);
            Assert.Equal(LayerType.Point, layer.Type);
            Assert.Equal(3, layer.ObjectCount);
            Assert.Equal(new Point(8500000, 50100000), layer.GetObjectCentroid(0));     // North at 8.5 / 50.1
            Assert.Equal("200", Convert.ToString(layer.GetValue(2, layer.Columns.GetFirstColumnWithName("Sales").Index)));
        }

        // J8 of a file without positions while a point layer is the map's work layer: the wizard preselects
        // matching the rows to that layer and updating its positions; a new point layer chosen instead is
        // named after the file (its name box was left empty: a layer without a name).
        [Fact]
        public void ImportWizard_NewPointLayerChosenInsteadOfTheWorkLayer_IsNamedAfterTheFile()
        {
            _started.NewProject();
            string csv;
            Map map = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap;
            map.WorkLayer = map.InsertSorted(KeyedShops("Worked", new[] { "Key;Rating", "BB;2.5", "AA;1.5" }, out csv));
            using (Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.DynamicImportWizard", true), true))
            {
                wizard.Show(_started.App.Gui.MdiParent);
                Pump();
                ((RadioButton)Find(wizard, "rbFile")).Checked = true;
                Find(wizard, "tbFileName").Text = csv;
                Assert.Equal("ImportAction", Next(wizard));
                Assert.True(((RadioButton)Find(wizard, "rbUpdatePoint")).Checked);
                ((RadioButton)Find(wizard, "rbGeocodeNewPoint")).Checked = true;
                Assert.Equal("GeocodeAction", Next(wizard));
                ((RadioButton)Find(wizard, "rbMatchLayer")).Checked = true;      // to the shops by Key
                Assert.Equal("GetDataColumns", Next(wizard));
                Assert.Equal("DynamicImportFinished", Next(wizard));
                ((Button)Field(wizard, "next")).PerformClick();
            }
            Assert.Equal(new[] { "Worked", "Worked.csv" }, _started.App.Project.Layers.Cast<Layer>().Select(l => l.Name).OrderBy(n => n));
        }

        // J8 with a decimal comma: the separators picked for a column in the source step are the ones
        // the import reads it with (the importer kept the schema it had read the file with before);
        // closing the wizard then releases its handler (the source grid's column picked before the
        // new preview broke the grid's disposal under Mono, which skipped the handler's).
        [Fact]
        public void ImportWizard_ReadsAColumnWithTheDecimalSeparatorPickedForIt()
        {
            string csv = Path.Combine(_started.Dir, "Comma.csv");
            File.WriteAllLines(csv, new[] { "Name;Lon;Lat;Power", "North;8.5;50.1;1234,5", "South;8.6;49.9;987,25" });
            Form map;
            using (Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.DynamicImportWizard", true), true))
            {
                wizard.Show(_started.App.Gui.MdiParent);
                Pump();
                ((RadioButton)Find(wizard, "rbFile")).Checked = true;
                Find(wizard, "tbFileName").Text = csv;
                Pump();
                ((ComboBox)Find(wizard, "cbColumn")).SelectedIndex = 3;     // Power
                ((ComboBox)Find(wizard, "cbDecimal")).SelectedItem = ",";
                ((ComboBox)Find(wizard, "cbGroup")).SelectedItem = ".";
                Assert.Equal("ImportAction", Next(wizard));
                Assert.Equal("GeocodeAction", Next(wizard));
                ((RadioButton)Find(wizard, "rbGeoData")).Checked = true;
                ((ComboBox)Find(wizard, "cbGeoStartX")).SelectedItem = "Lon";
                ((ComboBox)Find(wizard, "cbGeoStartY")).SelectedItem = "Lat";
                Assert.Equal("GetDataColumns", Next(wizard));
                Assert.Equal("DynamicImportFinished", Next(wizard));
                map = (Form)Field(Field(wizard, "_DataHandler"), "_FrmMap");
                ((Button)Field(wizard, "next")).PerformClick();
            }
            Assert.True(map.IsDisposed);
            Layer layer = _started.App.Project.SearchLayer("Comma.csv");
            _started.App.Project.LoadResource(layer);
            Column power = layer.Columns.GetFirstColumnWithName("Power");
            Assert.Equal("1234.5,987.25", string.Join(",", new[] { 0, 1 }.Select(i => Convert.ToString(layer.GetValue(i, power.Index), System.Globalization.CultureInfo.InvariantCulture))));
        }

        // J8 with a row whose Lat cell is empty: the error step shows that row (the grid is bound
        // before its error marks under Mono, which raised SelectionChanged on none) and the
        // import goes on with the other rows.
        [Fact]
        public void ImportWizard_ShowsARowWithoutPositionInTheErrorStep_AndImportsTheOthers()
        {
            string csv = Path.Combine(_started.Dir, "NoLat.csv");
            File.WriteAllLines(csv, new[] { "Name;Lon;Lat", "North;8.5;50.1", "South;8.6;", "East;8.8;50.0" });
            using (Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.DynamicImportWizard", true), true))
            {
                wizard.Show(_started.App.Gui.MdiParent);
                Pump();
                ((RadioButton)Find(wizard, "rbFile")).Checked = true;
                Find(wizard, "tbFileName").Text = csv;
                Next(wizard, true);
                Next(wizard, true);
                ((RadioButton)Find(wizard, "rbGeoData")).Checked = true;
                ((ComboBox)Find(wizard, "cbGeoStartX")).SelectedItem = "Lon";
                ((ComboBox)Find(wizard, "cbGeoStartY")).SelectedItem = "Lat";
                Assert.Equal("GetDataColumns", Next(wizard, true));
                Assert.Equal("CorrectErrors", Next(wizard, true));
                DataGridViewRow row = Assert.Single(((DataGridView)Find(wizard, "dataGridView1")).Rows.Cast<DataGridViewRow>());
                Assert.Contains("South", row.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)));
                Assert.Equal("DynamicImportFinished", Next(wizard, true));
                ((Button)Field(wizard, "next")).PerformClick();
            }
            Layer layer = _started.App.Project.SearchLayer("NoLat.csv");
            _started.App.Project.LoadResource(layer);
            Assert.Equal(2, layer.ObjectCount);
        }

        // J8, attributes into an existing layer: the wizard matches the rows of a file to the layer's
        // objects by a key column (the MatchColumn step) and writes the new column into them.
        [Fact]
        public void ImportWizard_MatchesAFilesRowsIntoAnExistingLayerByKey()
        {
            Layer shops = Shops("Rated");                               // sales 80, 140, 200
            string csv = Path.Combine(_started.Dir, "ratings.csv");
            File.WriteAllLines(csv, new[] { "Key;Rating", "140;2.5", "200;3.5", "80;1.5" });
            using (Form wizard = ImportWizardAtMatchColumn(shops, csv, true))
            {
                ComboBox target = (ComboBox)Find(wizard, "cbTarget");
                target.SelectedItem = target.Items.Cast<object>().First(o => o.ToString().StartsWith("Sales"));
                Assert.Equal("GetDataColumns", Next(wizard));
                Control spread = Find(wizard, "fpSpread1");
                object sheet = spread.GetType().GetProperty("ActiveSheet").GetValue(spread);
                if (!true.Equals(sheet.GetType().GetMethod("GetValue", new[] { typeof(int), typeof(int) }).Invoke(sheet, new object[] { 1, 0 })))
                    spread.GetType().GetMethod("Handle_CellMouseClick", Any).Invoke(spread, new object[] { null, new DataGridViewCellMouseEventArgs(0, 1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });   // tick Rating
                Assert.Equal("DynamicImportFinished", Next(wizard));      // no errors: the error step passes on
                ((Button)Field(wizard, "next")).PerformClick();
            }
            _started.App.Project.LoadResource(shops);
            Column rating = shops.Columns.GetFirstColumnWithName("Rating");
            Assert.Equal("1.5,2.5,3.5", string.Join(",", new[] { 0, 1, 2 }.Select(i => Convert.ToString(shops.GetValue(i, rating.Index), System.Globalization.CultureInfo.InvariantCulture))));
        }

        // J8 by a text key with a key not in the layer: the match step offers to keep the rows not found
        // as errors, the error step lists that row with the layer's keys, one of them is picked for it,
        // and Finish writes every row.
        [Fact]
        public void ImportWizard_ByKey_TakesTheKeyPickedInTheErrorStepForOneNotInTheLayer()
        {
            string csv;
            Layer shops = KeyedShops("Unmatched", new[] { "Key;Rating", "BB;2.5", "ZZ;9.5", "AA;1.5" }, out csv);
            // a list that never stops repainting keeps DoEvents from returning: the test fails instead of waiting
            Timer stuck = new Timer { Interval = 60000 };
            stuck.Tick += (s, e) => { stuck.Stop(); throw new TimeoutException("the wizard stopped answering"); };
            stuck.Start();
            using (stuck)
            using (Form wizard = ImportWizardAtMatchColumn(shops, csv, true))
            {
                // Key and ID, the first columns, are compared as text; the step shows the first action:
                // exact, the rows not found kept as errors
                Assert.Equal(0, ((ComboBox)Find(wizard, "cbNotFoundAction")).SelectedIndex);
                Assert.Equal("GetDataColumns", Next(wizard));
                Control spread = Find(wizard, "fpSpread1");
                object sheet = spread.GetType().GetProperty("ActiveSheet").GetValue(spread);
                if (!true.Equals(sheet.GetType().GetMethod("GetValue", new[] { typeof(int), typeof(int) }).Invoke(sheet, new object[] { 1, 0 })))
                    spread.GetType().GetMethod("Handle_CellMouseClick", Any).Invoke(spread, new object[] { null, new DataGridViewCellMouseEventArgs(0, 1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });
                Assert.Equal("CorrectErrors", Next(wizard));
                Assert.Contains("ZZ", ((DataGridView)Find(wizard, "dataGridView1")).Rows[0].Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)));
                ListView keys = (ListView)Field(Find(wizard, "fixErrors_DataImportControl1"), "lvValues");
                keys.SelectedIndices.Add(2);
                Pump();
                Button pick = keys.Parent.Controls.OfType<Button>().Single();
                Assert.Equal("CC", pick.Text);
                pick.PerformClick();
                Assert.Equal("DynamicImportFinished", Next(wizard));
                ((Button)Field(wizard, "next")).PerformClick();
            }
            _started.App.Project.LoadResource(shops);
            Column rating = shops.Columns.GetFirstColumnWithName("Rating");
            Assert.Equal("1.5,2.5,9.5", string.Join(",", new[] { 0, 1, 2 }.Select(i => Convert.ToString(shops.GetValue(i, rating.Index), System.Globalization.CultureInfo.InvariantCulture))));
        }

        // A file of values for AA, BB and ZZ, a key not in the layer.
        static readonly string[] ValuesForAABBAndZZ = { "Id;Value", "AA;100", "BB;200", "ZZ;999" };

        // Shops keyed AA, BB and CC, and a file of the given lines.
        Layer KeyedShops(string name, string[] file, out string csv)
        {
            Layer shops = Shops(name);
            shops.BeginSetValues(new[] { shops.IdColumn });
            for (int i = 0; i < 3; i++)
                shops.SetValue(i, shops.IdColumn.Index, new[] { "AA", "BB", "CC" }[i]);
            shops.EndSetValues();
            csv = Path.Combine(_started.Dir, name + ".csv");
            File.WriteAllLines(csv, file);
            return shops;
        }

        // J8 updating a point layer's positions from a file (Update point layer, by coordinates): the
        // rows find their objects by the column the import step marks, so the objects move and keep
        // their other values (the column step and the update step dropped the mark: every object
        // was deleted and made anew without its Sales).
        [Fact]
        public void ImportWizard_UpdatedPointLayer_KeepsTheValuesOfTheObjectsMoved()
        {
            _started.NewProject();
            string csv;
            Layer shops = Shops("Moved");
            shops.BeginSetValues(new[] { shops.IdColumn });
            for (int i = 0; i < 3; i++)
                shops.SetValue(i, shops.IdColumn.Index, new[] { "AA", "BB", "CC" }[i]);
            shops.EndSetValues();
            csv = Path.Combine(_started.Dir, "Moved.csv");
            File.WriteAllLines(csv, new[] { shops.IdColumn.Name + ";Lon;Lat", "AA;9.5;51.1", "BB;9.6;51.2", "CC;9.7;51.3" });
            using (Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.DynamicImportWizard", true), true))
            {
                wizard.Show(_started.App.Gui.MdiParent);
                Pump();
                ((RadioButton)Find(wizard, "rbFile")).Checked = true;
                Find(wizard, "tbFileName").Text = csv;
                Assert.Equal("ImportAction", Next(wizard));
                ((RadioButton)Find(wizard, "rbUpdatePoint")).Checked = true;
                ((ComboBox)Find(wizard, "cbPointLayer")).SelectedItem = shops;
                Assert.Equal("GeocodeAction", Next(wizard));
                ((RadioButton)Find(wizard, "rbGeoData")).Checked = true;
                ((ComboBox)Find(wizard, "cbGeoStartX")).SelectedItem = "Lon";
                ((ComboBox)Find(wizard, "cbGeoStartY")).SelectedItem = "Lat";
                Assert.Equal("GetDataColumns", Next(wizard));
                Assert.Equal("UpdateGeocode", Next(wizard));
                Assert.Equal("DynamicImportFinished", Next(wizard));
                ((Button)Field(wizard, "next")).PerformClick();
            }
            _started.App.Project.LoadResource(shops);
            Column sales = shops.Columns.GetFirstColumnWithName("Sales");
            Assert.Equal("AA 80 9500000,51100000|BB 140 9600000,51200000|CC 200 9700000,51300000", string.Join("|", Enumerable.Range(0, shops.ObjectCount)
                .Select(i => shops.GetValue(i, shops.IdColumn.Index) + " " + shops.GetValue(i, sales.Index) + " " + shops.GetObjectCentroid(i).X + "," + shops.GetObjectCentroid(i).Y).OrderBy(r => r)));
        }

        // J8: a saved import chosen in the wizard whose file holds other XML, no import settings, is read to its end
        // (the reader went on past the end of the file for ever, and the wizard hung)
        [Fact]
        public void ImportWizard_SavedImportFileWithoutSettings_IsReadToItsEnd()
        {
            string imp = Path.Combine(_started.Dir, "Other.imp");
            File.WriteAllText(imp, "<?xml version=\"1.0\"?><Settings count=\"0\" />");
            using (Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.DynamicImportWizard", true), true))
            {
                object handler = Field(wizard, "_DataHandler");
                System.Threading.Tasks.Task read = System.Threading.Tasks.Task.Run(() => Call(handler, "ReadImportSettings", imp));
                Assert.True(read.Wait(30000), "the file was still being read after 30 s");
            }
        }

        // The import wizard shown (its messages handled first or not), the file chosen and the data
        // to be added to the layer, at its column match step.
        Form ImportWizardAtMatchColumn(Layer shops, string csv, bool pump)
        {
            Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.DynamicImportWizard", true), true);
            wizard.Show(_started.App.Gui.MdiParent);
            if (pump)
                Pump();
            ((RadioButton)Find(wizard, "rbFile")).Checked = true;
            Find(wizard, "tbFileName").Text = csv;
            Assert.Equal("ImportAction", Next(wizard));
            ((RadioButton)Find(wizard, "rbImport")).Checked = true;
            ((ComboBox)Find(wizard, "cbImportLayer")).SelectedItem = shops;
            Assert.Equal("MatchColumn", Next(wizard));
            return wizard;
        }

        // J8 by a text key with the file chosen as soon as the wizard opens: the column step shows.
        // The position step, made with the wizard but not shown here, wrote its settings (an empty
        // end point match among them) once its quality bars' timer ran, and the import threw.
        [Fact]
        public void ImportWizard_ByKey_ShowsTheColumnStepWhenTheFileIsChosenAtOnce()
        {
            string csv;
            Layer shops = KeyedShops("Quick", ValuesForAABBAndZZ, out csv);
            using (Form wizard = ImportWizardAtMatchColumn(shops, csv, false))
                Assert.Equal("GetDataColumns", Next(wizard));
        }

        // J8 by a text key with Next clicked as soon as the import has ended: the error step stays
        // for the key not in the layer. The table it shows takes the import's errors on a timer
        // through the message loop, which has not run yet then.
        [Fact]
        public void ImportWizard_ByKey_StopsAtTheErrorStepWhenNextFollowsTheImportAtOnce()
        {
            string csv;
            Layer shops = KeyedShops("Hurried", ValuesForAABBAndZZ, out csv);
            using (Form wizard = ImportWizardAtMatchColumn(shops, csv, true))
            {
                Button next = (Button)Field(wizard, "next");
                next.PerformClick();                                     // GetDataColumns starts the import
                object handler = Field(wizard, "_DataHandler");
                for (int i = 0; i < 600 && (bool)handler.GetType().GetProperty("ImportInProgress").GetValue(handler); i++)
                    System.Threading.Thread.Sleep(50);
                next.PerformClick();
                Assert.Equal("CorrectErrors", Steps(wizard));
                DataGridView errors = (DataGridView)Find(wizard, "dataGridView1");
                for (int i = 0; i < 30 && errors.Rows.Count == 0; i++)
                    Pump();
                Assert.Contains("ZZ", Assert.Single(errors.Rows.Cast<DataGridViewRow>()).Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)));
            }
        }

        // J8 by a text key: Back from the column step to the match step, after a column is ticked (the
        // target it starts matches the rows), shows the match step again, and the import goes on.
        [Fact]
        public void ImportWizard_ByKey_BackToTheMatchStepAfterTickingAColumn_GoesOn()
        {
            string csv;
            Layer shops = KeyedShops("Back", new[] { "Key;Rating", "BB;2.5", "CC;3.5", "AA;1.5" }, out csv);
            using (Form wizard = ImportWizardAtMatchColumn(shops, csv, true))
            {
                Assert.Equal("GetDataColumns", Next(wizard));
                Control spread = Find(wizard, "fpSpread1");
                spread.GetType().GetMethod("Handle_CellMouseClick", Any).Invoke(spread, new object[] { null, new DataGridViewCellMouseEventArgs(0, 1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });   // tick or untick Rating
                Pump();
                ((Button)Field(wizard, "back")).PerformClick();
                Pump();
                Assert.Equal("MatchColumn", Steps(wizard));
                Assert.Equal("GetDataColumns", Next(wizard));
                object sheet = spread.GetType().GetProperty("ActiveSheet").GetValue(spread);
                if (!true.Equals(sheet.GetType().GetMethod("GetValue", new[] { typeof(int), typeof(int) }).Invoke(sheet, new object[] { 1, 0 })))
                    spread.GetType().GetMethod("Handle_CellMouseClick", Any).Invoke(spread, new object[] { null, new DataGridViewCellMouseEventArgs(0, 1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });   // tick Rating
                Assert.Equal("DynamicImportFinished", Next(wizard));
                ((Button)Field(wizard, "next")).PerformClick();
            }
            _started.App.Project.LoadResource(shops);
            Column rating = shops.Columns.GetFirstColumnWithName("Rating");
            Assert.Equal("1.5,2.5,3.5", string.Join(",", new[] { 0, 1, 2 }.Select(i => Convert.ToString(shops.GetValue(i, rating.Index), System.Globalization.CultureInfo.InvariantCulture))));
        }

        static Point[] Square(double lon, double lat, double half)
        {
            Func<double, int> m = v => (int)Math.Round(v * 1000000);
            return new[] { new Point(m(lon - half), m(lat - half)), new Point(m(lon + half), m(lat - half)), new Point(m(lon + half), m(lat + half)), new Point(m(lon - half), m(lat + half)), new Point(m(lon - half), m(lat - half)) };
        }

        // A polygon layer with the given IDs, centres and half sizes (degrees); values go into the extra columns.
        Layer Areas(string name, string[] ids, double[][] centres, double half, params object[][] values)
        {
            Project project = _started.App.Project;
            Layer layer = project.NewLayer(name, LayerType.Polygon, null);
            project.LoadResource(layer);
            Column region = values.Length > 0 ? layer.InsertColumn("Region", LayerColumnType.String, -1) : null;
            Column rate = values.Length > 0 ? layer.InsertColumn("Rate", LayerColumnType.FloatingPoint, -1) : null;
            layer.BeginSetValues(values.Length > 0 ? new[] { layer.IdColumn, region, rate } : new[] { layer.IdColumn });
            for (int i = 0; i < ids.Length; i++)
            {
                int o = layer.AddGeoObject(Square(centres[i][0], centres[i][1], half));
                layer.SetValue(o, layer.IdColumn.Index, ids[i]);
                if (values.Length > 0) { layer.SetValue(o, region.Index, values[i][0]); layer.SetValue(o, rate.Index, values[i][1]); }
            }
            layer.EndSetValues();
            return layer;
        }

        // J11: the data transfer wizard as FileTransferLayerData opens it moves the Region and Rate of
        // two large areas into the squares inside them, matched by ID (B and C in both layers) or by
        // the nearest location (every square). Rate is added up by default: each square takes its
        // area's rate once. The last step's result names the way of matching with both layers.
        [Theory]
        [InlineData("rbMatch", ",South,North,", ",1.25,7.5,")]
        [InlineData("rbNextLoc", "South,South,North,North", "1.25,1.25,7.5,7.5")]
        public void TransferWizard_WritesTheSourceValuesIntoTheTargetLayer(string choice, string regions, string rates)
        {
            Layer source = Areas("Regions " + choice, new[] { "B", "C" }, new[] { new[] { 8.5, 49.5 }, new[] { 8.5, 50.5 } }, 0.5, new object[] { "South", 1.25 }, new object[] { "North", 7.5 });
            Layer target = Areas("Squares " + choice, new[] { "A", "B", "C", "D" }, new[] { new[] { 8.2, 49.5 }, new[] { 8.7, 49.5 }, new[] { 8.2, 50.5 }, new[] { 8.7, 50.5 } }, 0.1);
            Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer.DynamicDataTransferWizard", true), true);
            try
            {
                wizard.Show(_started.App.Gui.MdiParent);
                Pump();
                ((ComboBox)Find(wizard, "cbSourceLayer")).SelectedItem = source;
                ((ComboBox)Find(wizard, "cbTargetLayer")).SelectedItem = target;
                Assert.Equal("ConfigureCalculation", Next(wizard, true));
                ((RadioButton)Find(wizard, choice)).Checked = true;
                if (choice == "rbMatch")
                    Assert.Equal("DataTransferMatchColumns", Next(wizard, true));   // the ID columns are matched by default
                Assert.Equal("ConfigureTransferColumns", Next(wizard, true));
                Control spread = Find(wizard, "fpSpread1");
                MethodInfo click = spread.GetType().GetMethod("Handle_CellMouseClick", Any);
                foreach (int row in new[] { 2, 3 })                            // tick Region and Rate
                    click.Invoke(spread, new object[] { null, new DataGridViewCellMouseEventArgs(0, row, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });
                Assert.Equal("TransferFinished", Next(wizard, true));                // no errors: the error step passes on
                string result = Find(wizard, "tbResult").Text;                // the way of matching with both layers
                Assert.True(result.Contains(source.Name) && result.Contains(target.Name), "result: " + result);
                ((Button)Field(wizard, "next")).PerformClick();               // Finish writes the values and closes
            }
            finally
            {
                if (!wizard.IsDisposed) wizard.Dispose();
            }
            Column region = target.Columns.GetFirstColumnWithName("Region");
            Assert.Equal(regions, string.Join(",", new[] { 0, 1, 2, 3 }.Select(i => Convert.ToString(target.GetValue(i, region.Index)))));
            Column rate = target.Columns.GetFirstColumnWithName("Rate");
            Assert.Equal(rates, string.Join(",", new[] { 0, 1, 2, 3 }.Select(i => Convert.ToString(target.GetValue(i, rate.Index), System.Globalization.CultureInfo.InvariantCulture))));
        }

        // J11: Back from the column step to the key columns, after a column is ticked (its preview
        // starts the matching), shows the key columns again, and the transfer goes on (the step set
        // its match while the importer matched: an exception out of the Back click ended the program).
        [Fact]
        public void TransferWizard_BackToTheKeyColumnsAfterTickingAColumn_GoesOn()
        {
            Layer source = Areas("Regions back", new[] { "B", "C" }, new[] { new[] { 8.5, 49.5 }, new[] { 8.5, 50.5 } }, 0.5, new object[] { "South", 1.25 }, new object[] { "North", 7.5 });
            Layer target = Areas("Squares back", new[] { "A", "B", "C" }, new[] { new[] { 8.2, 49.5 }, new[] { 8.7, 49.5 }, new[] { 8.2, 50.5 } }, 0.1);
            Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer.DynamicDataTransferWizard", true), true);
            try
            {
                wizard.Show(_started.App.Gui.MdiParent);
                Pump();
                ((ComboBox)Find(wizard, "cbSourceLayer")).SelectedItem = source;
                ((ComboBox)Find(wizard, "cbTargetLayer")).SelectedItem = target;
                Next(wizard);
                Assert.Equal("DataTransferMatchColumns", Next(wizard));
                Assert.Equal("ConfigureTransferColumns", Next(wizard));
                Control spread = Find(wizard, "fpSpread1");
                spread.GetType().GetMethod("Handle_CellMouseClick", Any).Invoke(spread, new object[] { null, new DataGridViewCellMouseEventArgs(0, 2, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });   // tick Region
                ((Button)Field(wizard, "back")).PerformClick();
                Pump();
                Assert.Equal("DataTransferMatchColumns", Steps(wizard));
                Assert.Equal("ConfigureTransferColumns", Next(wizard));
                Assert.Equal("TransferFinished", Next(wizard));
                ((Button)Field(wizard, "next")).PerformClick();
            }
            finally
            {
                if (!wizard.IsDisposed) wizard.Dispose();
            }
            Column region = target.Columns.GetFirstColumnWithName("Region");
            Assert.Equal(",South,North", string.Join(",", new[] { 0, 1, 2 }.Select(i => Convert.ToString(target.GetValue(i, region.Index)))));
        }

        // J11: the column step offers each column's action (Sum, Average, Min, Max, ...); two
        // small areas of ID S (rates 1 and 2) and two of ID N (3 and 4), matched by ID, give the
        // areas S and N the average 1.5 and 3.5 (the step showed the import's add-up box: only
        // Sum or Overwrite).
        [Fact]
        public void TransferWizard_AverageChosenForAColumn_AveragesTheSourceRowsOfATarget()
        {
            Layer source = Areas("Parts", new[] { "S", "S", "N", "N" }, new[] { new[] { 8.3, 49.4 }, new[] { 8.7, 49.6 }, new[] { 8.3, 50.4 }, new[] { 8.7, 50.6 } }, 0.05, new object[] { "a", 1.0 }, new object[] { "b", 2.0 }, new object[] { "c", 3.0 }, new object[] { "d", 4.0 });
            Layer target = Areas("Wholes", new[] { "S", "N" }, new[] { new[] { 8.5, 49.5 }, new[] { 8.5, 50.5 } }, 0.5);
            Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer.DynamicDataTransferWizard", true), true);
            try
            {
                wizard.Show(_started.App.Gui.MdiParent);
                Pump();
                ((ComboBox)Find(wizard, "cbSourceLayer")).SelectedItem = source;
                ((ComboBox)Find(wizard, "cbTargetLayer")).SelectedItem = target;
                Next(wizard);
                Assert.Equal("DataTransferMatchColumns", Next(wizard));
                Assert.Equal("ConfigureTransferColumns", Next(wizard));
                FarPoint.Win.Spread.FpSpread spread = (FarPoint.Win.Spread.FpSpread)Find(wizard, "fpSpread1");
                FarPoint.Win.Spread.Cell action = spread.ActiveSheet.Cells[3, 5];                 // Rate's action
                action.Value = ((FarPoint.Win.Spread.CellType.ComboBoxCellType)action.CellType).Items[2];   // Average
                spread.GetType().GetMethod("Handle_CellMouseClick", Any).Invoke(spread, new object[] { null, new DataGridViewCellMouseEventArgs(0, 3, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });   // tick Rate
                Assert.Equal("TransferFinished", Next(wizard));
                ((Button)Field(wizard, "next")).PerformClick();
            }
            finally
            {
                if (!wizard.IsDisposed) wizard.Dispose();
            }
            Column rate = target.Columns.GetFirstColumnWithName("Rate");
            Assert.Equal("1.5,3.5", string.Join(",", new[] { 0, 1 }.Select(i => Convert.ToString(target.GetValue(i, rate.Index), System.Globalization.CultureInfo.InvariantCulture))));
        }

        // J11: a source row whose key the target lacks, matched in the error step to the previous key
        // (X to C), takes its Rate as it is, 3.75 (the error table held it in the current culture's
        // format and the correction read it in the layer source's, the UI culture's: 375)
        [Fact]
        public void TransferWizard_RowMatchedInTheErrorStep_KeepsItsDecimalValue()
        {
            Layer source = Areas("Rates of X", new[] { "B", "X" }, new[] { new[] { 8.5, 49.5 }, new[] { 8.5, 50.5 } }, 0.05, new object[] { "b", 1.25 }, new object[] { "x", 3.75 });
            Layer target = Areas("Keys to X", new[] { "A", "B", "C" }, new[] { new[] { 8.2, 49.5 }, new[] { 8.5, 49.5 }, new[] { 8.8, 49.5 } }, 0.1);
            Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer.DynamicDataTransferWizard", true), true);
            try
            {
                wizard.Show(_started.App.Gui.MdiParent);
                Pump();
                ((ComboBox)Find(wizard, "cbSourceLayer")).SelectedItem = source;
                ((ComboBox)Find(wizard, "cbTargetLayer")).SelectedItem = target;
                Next(wizard);
                Assert.Equal("DataTransferMatchColumns", Next(wizard));
                Assert.Equal("ConfigureTransferColumns", Next(wizard));
                Control spread = Find(wizard, "fpSpread1");
                spread.GetType().GetMethod("Handle_CellMouseClick", Any).Invoke(spread, new object[] { null, new DataGridViewCellMouseEventArgs(0, 3, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });   // tick Rate
                Assert.Equal("DataTransferCorrectErrors", Next(wizard));
                Control worker = All(wizard).First(c => c.GetType().Name == "TransferErrorWorker");
                DataGridView errors = (DataGridView)Field(worker, "dataGridView1");
                errors.ClearSelection();
                errors.Rows[0].Cells[1].Selected = true;                    // X's ID
                Call(worker, "MatchToPrevious");
                Assert.Equal("TransferFinished", Next(wizard));
                ((Button)Field(wizard, "next")).PerformClick();
            }
            finally
            {
                if (!wizard.IsDisposed) wizard.Dispose();
            }
            Column rate = target.Columns.GetFirstColumnWithName("Rate");
            Assert.Equal(",1.25,3.75", string.Join(",", new[] { 0, 1, 2 }.Select(i => Convert.ToString(target.GetValue(i, rate.Index), System.Globalization.CultureInfo.InvariantCulture))));
        }

        // J11's error list of the old transfer (DataTransferHandler): two row selections that overlap on a row, then
        // delete, remove just the selected rows (the shared row was removed twice, and the unselected row after it too)
        [Fact]
        public void TransferErrorList_OverlappingRowSelections_DeleteOnlyTheSelectedRows()
        {
            Layer source = Shops("Unmatched shops");
            Column sales = source.Columns.GetFirstColumnWithName("Sales");
            ImportAdapter adapter = Shops("Matched shops").CreateImportAdapter();
            adapter.ImportColumnMatchings = new[] { new ImportColumnMatching("Sales", sales.Key, "Sales", LayerColumnType.Integer, ColumnImportAction.Overwrite, sales.Index, false, null) };
            Type type = Gui.GetType("SymeLor.GeoMarketing.Gui.frmCorrectDataTransfer", true);
            using (Form form = (Form)Activator.CreateInstance(type, true))
            {
                type.GetProperty("TransferType", Any).SetValue(form, Enum.Parse(Gui.GetType("SymeLor.GeoMarketing.Gui.TransferType", true), "Hierarchy"));
                type.GetProperty("SourceLayer", Any).SetValue(form, source);
                type.GetProperty("ImportAdapter", Any).SetValue(form, adapter);
                type.GetProperty("ErrorList", Any).SetValue(form, new[] { 0, 1, 2 }.Select(i => new LayerImportResult(LayerImportResultType.NotFound, 1, i)).ToArray());
                type.GetProperty("Data", Any).SetValue(form, new ArrayList { new object[] { 80 }, new object[] { 140 }, new object[] { 200 } });
                FarPoint.Win.Spread.SheetView sheet = (FarPoint.Win.Spread.SheetView)Field(form, "fpSpread1_Sheet1");
                sheet.AddSelection(0, -1, 2, -1);
                sheet.AddSelection(1, -1, 1, -1);
                Call(form, "button3_Click", null, EventArgs.Empty);
                Assert.Equal(1, sheet.RowCount);
                Assert.Single((LayerImportResult[])type.GetProperty("ErrorList", Any).GetValue(form));
                Assert.Equal(200, Convert.ToInt32(sheet.Cells[0, 0].Value));
            }
        }

        // J11's lookup of a value for a row of the error list, its table sorted by a double click on
        // the name's header: searching on from the cell the user picked goes on after that cell's
        // object, not after the object whose layer row has the picked row's number
        [Fact]
        public void LookupValue_InTheSortedTable_SearchesOnAfterThePickedCell()
        {
            Layer shops = Shops("Looked up shops");
            Column name = shops.InsertColumn("Name", LayerColumnType.String, -1, 10);
            shops.BeginSetValues(new[] { name });
            string[] names = { "Bx", "Ax", "Cx" };
            for (int i = 0; i < 3; i++)
                shops.SetValue(i, name.Index, names[i]);
            shops.EndSetValues();
            Type type = Gui.GetType("SymeLor.GeoMarketing.Gui.frmLookupValue", true);
            using (Form form = (Form)Activator.CreateInstance(type, Any, null, new object[] { shops.CreateImportAdapter(), name.Key, null }, null))
            {
                type.GetProperty("DisplayLayer", Any).SetValue(form, shops);
                form.Show();
                object viewer = Field(form, "layerDataViewer1");
                Call(viewer, "Handle_MyFpSpread_ColumnDoubleClicked", name.Index, null);
                // the user picks "Ax", the first row, as the grid reports it
                Call(viewer, "ActivateCell", 0, name.Index);
                Call(form, "layerDataViewer1_ActiveCellChanged", 0, name.Index);
                Assert.Equal("Ax", ((TextBox)Field(form, "textBox1")).Text);
                ((TextBox)Field(form, "tbSearch")).Text = "x";
                Call(form, "button4_Click", null, EventArgs.Empty);
                object[] active = { 0, 0 };
                viewer.GetType().GetMethod("GetActiveCell").Invoke(viewer, active);
                Assert.Equal("Cx", shops.GetValue(Convert.ToInt32(Call(Field(viewer, "_SortedLayerView"), "GetOriginalIndex", active[0])), name.Index));
            }
        }

        static System.Collections.Generic.IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls) { yield return c; foreach (Control d in All(c)) yield return d; }
        }

        // J11's tool FileTransferLayerData follows the work layer: making a layer the work layer
        // refreshes the ribbon's tool states, so the tool is enabled.
        [Fact]
        public void WorkLayerChange_EnablesTheTransferTool()
        {
            MapLayer first = Show(Shops("Work layer"));
            Map map = first.Map;
            map.Layout.StartTransaction("TA_Map_AddLayer");
            MapLayer second = map.ElementRoot.InsertLayer(Shops("Second work layer"), -1);
            map.Layout.CommitTransaction();
            Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ribbon = (Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)_started.App.Gui.MdiParent.GetType().GetProperty("UltraToolbar", Any).GetValue(_started.App.Gui.MdiParent);
            ribbon.Tools["FileTransferLayerData"].SharedProps.Enabled = false;
            map.WorkLayer = map.WorkLayer.Key == second.Key ? first : second;
            Assert.True(ribbon.Tools["FileTransferLayerData"].SharedProps.Enabled);
        }

        // J11 in a project of point layers only, which the transfer wizard offers neither as source nor
        // as target: the tool says there are too few layers (the wizard threw on its empty lists).
        [Fact]
        public void TransferTool_WithOnlyPointLayers_SaysTooFewLayers()
        {
            Assert.True(_started.App.CloseProject());
            _started.App.NewProject(Path.Combine(_started.Dir, "points.rgx"));
            Shops("Points A");
            Shops("Points B");
            object gui = _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui);
            Assert.Equal(1, ModalDialogs.Close("MessageBoxForm", () => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "FileTransferLayerData", new object[0] })));
        }

        // A layout with one map showing the layer.
        MapLayer Show(Layer layer)
        {
            Layout layout = _started.App.Project.NewLayout(layer.Name + " map", null, new Size(21000, 29700), false);
            _started.App.Project.LoadResource(layout);
            Page page = layout.GetFirstPage();
            layout.StartTransaction("TA_Map_AddLayer");
            Map map = page.AddMap(new RECTANGLE(500, page.Section.Height - 500, page.Section.Width - 500, 500), null);
            MapLayer mapLayer = map.ElementRoot.InsertLayer(layer, -1);
            layout.CommitTransaction();
            return mapLayer;
        }

        // J18 as its tool ShowPresentationWizard opens it: the steps up to a shading by locations show every
        // control inside, uncovered and readable; the wizard is cancelled before the shading.
        [Fact]
        public void ShadingWizard_FromItsTool_ShowsWorkableSteps()
        {
            Show(Shops("Shading steps"));
            string steps = "";
            object gui = _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui);
            ModalDialogs.Answer(() => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "ShowPresentationWizard", new object[0] }),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "ShadingWizard", wizard =>
                {
                    for (int i = 0; i < 4; i++)
                    {
                        steps += Steps(wizard) + " ";
                        if (i == 1)
                            ((RadioButton)Find(wizard, "rbLocation")).Checked = true;
                        Workable.Assert((Control)Field(wizard, "panelStep"));
                        ((Button)Field(wizard, "next")).PerformClick();
                        Pump();
                    }
                    wizard.Close();
                } } });
            Assert.Equal("ChooseMapLayer ChooseFirstLevelConstraints ChooseLocationConstraints ChooseLocationLayer2 ", steps);
        }

        // J18: the shading wizard's handler shades the map layer by a number column (ABC classes): each shop,
        // the smallest too, falls in one of the classes. The ABC renderer is licensed: the test begins behind
        // the check, with the renderer the Backend adds after it.
        [Fact]
        public void ShadingWizard_ShadesTheMapLayerByTheChosenColumn()
        {
            MapLayer mapLayer = Shaded(Shops("Shaded"), 12, "Abc");
            Assert.Same(mapLayer.Presentations.Abc, mapLayer.Presentations.ActivePresentation);
            AbcPresentationDescription abc = mapLayer.Presentations.Abc.GetDescription();
            Assert.Equal(new[] { 1, 1, 1 }, mapLayer.Presentations.Abc.CountObjectsInAbcRanges(abc.ColumnKey, abc.Ranges, abc.RangeBoundsMode));
        }

        // J18 (issue 109): with the palette shipped beside the program, which it loads at its start, ABC
        // class A, the largest shop, is shaded in a visible colour, not white as an unshaded area.
        [Fact]
        public void ShadingWizard_Abc_ShadesClassAVisiblyWithTheShippedPalette()
        {
            Assert.True(SymeLor.GeoMarketing.Gui.PaletteManager.GetManager().LoadPalette(Path.Combine(Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "palettes", "palette.pal")));
            MapLayer mapLayer = Shaded(Shops("Abc colours"), 12, "Abc");
            Assert.NotEqual(Color.White.ToArgb(), mapLayer.Presentations.Abc.GetDescription().Ranges[0].Symbol.Color.ToArgb());
        }

        // J18/J19: the wizard's charts are as large as it sets them, 8 mm (800 layout units) for the largest
        // shop's bar. The chart renderer is licensed: as above.
        [Fact]
        public void ShadingWizard_DrawsTheChartsAtTheirSizeInMillimetres()
        {
            Layer shops = Shops("Charted");
            MapLayer mapLayer = Shaded(shops, 11, "DiagramAbsolute");
            RECTANGLE largest = mapLayer.Presentations.Charts.GetChartRectangle(shops.GetObjectKey(2));
            Assert.Equal(800, largest.Right - largest.Left);
        }

        // The map layer of the layer with a shading the wizard's handler sets on the Sales column, the
        // licensed renderer of that type added as the Backend adds it after the licence check.
        MapLayer Shaded(Layer layer, ushort rendererType, string shading)
        {
            return Shade(Show(layer), rendererType, shading, Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard.ShadingHandler", true), true));
        }

        MapLayer Shade(MapLayer mapLayer, ushort rendererType, string shading, object handler)
        {
            object project = _started.App.Project.InternalProject;
            object renderer = project.GetType().GetMethod("CreateLayerRenderer", new[] { typeof(ushort), typeof(SymeLor.GeoMarketing.Interfaces.IMapLayer) }).Invoke(project, new object[] { rendererType, mapLayer.BackendMapLayer });
            ((IList)mapLayer.BackendMapLayer.GetType().GetField("_renderers", Any).GetValue(mapLayer.BackendMapLayer)).Add(renderer);
            renderer.GetType().GetMethod("InitDependencies").Invoke(renderer, null);
            handler.GetType().GetProperty("Map").SetValue(handler, mapLayer.Map);
            handler.GetType().GetProperty("TargetLayer").SetValue(handler, mapLayer);
            handler.GetType().GetProperty("SelectedColumns").SetValue(handler, new[] { mapLayer.Layer.Columns.GetFirstColumnWithName("Sales") });
            Type shadings = Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard.Shadings", true);
            Call(handler, "SetShading", Enum.Parse(shadings, shading), false);
            Call(handler, "Commit");
            return mapLayer;
        }

        // J18 with no map open: the wizard shades the layer in a layout of its own; finished, that layout
        // stays in the project with the shading, shown and held once as any layout (before, it was
        // closed with the wizard and the shading lost).
        [Fact]
        public void ShadingWizard_WithNoMapOpen_KeepsAndShowsItsShadedLayout()
        {
            Layer shops = Shops("No map open");
            foreach (ProjectResource shown in _started.App.Gui.GetVisibleResources())
                _started.App.Gui.SetResourceVisible(shown, false);
            MapLayer shaded = null;
            object gui = _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui);
            ModalDialogs.Answer(() => gui.GetType().GetMethod("Handle_Toolbar_Click", Any).Invoke(gui, new object[] { "ShowPresentationWizard", new object[0] }),
                new System.Collections.Generic.Dictionary<string, Action<Form>> { { "ShadingWizard", wizard =>
                {
                    object handler = Field(wizard, "_ShadingHandler");
                    Map map = (Map)handler.GetType().GetProperty("Map").GetValue(handler);
                    shaded = Shade(Enumerable.Range(0, map.MapLayers.Count).Select(i => map.MapLayers[i]).Single(m => m.Layer.Key == shops.Key), 12, "Abc", handler);
                    Call(wizard, "FinishNow");
                } } });
            Assert.True(_started.App.Project.Layouts.Exist(shaded.Map.Layout.Key));
            Assert.Same(shaded.Presentations.Abc, shaded.Presentations.ActivePresentation);
            Assert.True(_started.App.Gui.IsResourceVisible(shaded.Map.Layout));
            Assert.Equal(1, shaded.Map.Layout.GlobalOpenInstances);
        }

        // J18: for absolute and relative shading the columns step offers the number columns, whole and
        // decimal, and no text column.
        [Fact]
        public void ShadingWizard_OffersTheNumberColumnsForAbsoluteShading()
        {
            Layer layer = Shops("Decimals");
            layer.InsertColumn("Revenue", LayerColumnType.FloatingPoint, -1, 0);
            object handler = Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard.ShadingHandler", true), true);
            handler.GetType().GetProperty("TargetLayer").SetValue(handler, Show(layer));
            handler.GetType().GetProperty("EndPoint").SetValue(handler, Enum.Parse(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard.ShadingWizardEndPoints", true), "Absolute"));
            Assert.Equal(new[] { "Sales", "Revenue" }, ((IEnumerable)Call(handler, "GetFittingColumns")).Cast<Column>().Select(c => c.Name));
        }

        // J41: the circle wizard's handler draws one circle per location and radius into a new layer.
        [Fact]
        public void CircleWizard_MakesCirclesAroundTheLocations()
        {
            Layer shops = Shops("Circled");
            int before = _started.App.Project.Layers.Count;
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.CircleWizard", true), Any, null, new object[] { _started.App.Project }, null))
            {
                object handler = Field(wizard, "_CreateCirclesHandler");
                handler.GetType().GetProperty("LocationLayer").SetValue(handler, shops);
                handler.GetType().GetProperty("LocationDataColumnKey").SetValue(handler, shops.Columns.GetFirstColumnWithName("Sales").Key);
                handler.GetType().GetProperty("Radiuses").SetValue(handler, new ArrayList { 1.0, 2.0 });
                Assert.True((bool)Call(handler, "Execute", new SymeLor.GeoMarketing.Gui.ProgressControl()));
                Layer circles = (Layer)handler.GetType().GetProperty("TargetLayer").GetValue(handler);
                Assert.Equal(LayerType.Polygon, circles.Type);
                Assert.Equal(6, circles.ObjectCount);
                // each circle carries its location's sales
                Column sales = circles.Columns.GetFirstColumnWithName((string)handler.GetType().GetProperty("NewDataColumnName").GetValue(handler));
                for (int i = 0; i < 6; i++)
                    Assert.Contains(Convert.ToInt32(circles.GetValue(i, sales.Index)), new[] { 80, 140, 200 });
                Call(handler, "Commit");
            }
            Assert.Equal(before + 1, _started.App.Project.Layers.Count);
        }

        // J41 with data from an area layer: the data step's columns are summed into each circle,
        // every area by the share of it the circle covers (two 1 km squares wholly inside: 1000 + 2000).
        [Fact]
        public void CircleWizard_ImportsAreaData_AsTheSumOverTheCircle()
        {
            Layer shops = Shops("Circled areas"), squares = _started.App.Project.NewLayer("Pop squares", LayerType.Polygon, null);
            _started.App.Project.LoadResource(squares);
            Column pop = squares.InsertColumn("Pop", LayerColumnType.Integer, -1, 0);
            for (int i = 0; i < 2; i++)
            {
                int x = 8500000 - 14000 * i, y = 50000000;
                squares.SetValue(squares.AddGeoObject(new[] { new Point(x, y), new Point(x + 14000, y), new Point(x + 14000, y + 9000), new Point(x, y + 9000), new Point(x, y) }), pop.Index, 1000 * (i + 1));
            }
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.CircleWizard", true), Any, null, new object[] { _started.App.Project }, null))
            using (Control step = (Control)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.CirclesImportData", true), true))
            {
                object handler = Field(wizard, "_CreateCirclesHandler");
                handler.GetType().GetProperty("LocationLayer").SetValue(handler, shops);
                handler.GetType().GetProperty("LocationDataColumnKey").SetValue(handler, shops.IdColumn.Key);
                handler.GetType().GetProperty("Radiuses").SetValue(handler, new ArrayList { 5.0 });
                // as the data step hands on its choices for an area layer
                handler.GetType().GetProperty("ImportData").SetValue(handler, true);
                handler.GetType().GetProperty("LinkColumns").SetValue(handler, false);
                handler.GetType().GetProperty("ImportSourceLayer").SetValue(handler, squares);
                handler.GetType().GetProperty("ImportColumnMatching").SetValue(handler, Call(step, "GetColumns", squares));
                Assert.True((bool)Call(handler, "Execute", new SymeLor.GeoMarketing.Gui.ProgressControl()));
                Layer circles = (Layer)handler.GetType().GetProperty("TargetLayer").GetValue(handler);
                Assert.Equal(3000.0, Convert.ToDouble(circles.GetValue(0, circles.Columns.GetFirstColumnWithName("Pop").Index)), 0);
                Call(handler, "Commit");
            }
        }

        // J41 cancelled after a closed polygon layer was chosen as the target: the handler closes it again.
        [Fact]
        public void CircleWizard_Cancelled_ClosesTheTargetLayerItOpened()
        {
            Layer areas = _started.App.Project.NewLayer("Circle target", LayerType.Polygon, null);
            Assert.False(areas.IsLocalOpen);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.CircleWizard", true), Any, null, new object[] { _started.App.Project }, null))
            {
                object handler = Field(wizard, "_CreateCirclesHandler");
                handler.GetType().GetProperty("TargetLayer").SetValue(handler, areas);
                Assert.True(areas.IsLocalOpen);
                Call(handler, "Rollback");
                Call(handler, "Abort");
            }
            Assert.False(areas.IsLocalOpen);
        }

        // J42: distance zone sizes, typed in the display unit, go to the zone handler in km, the unit
        // of the router's Kilometers mode that the handler asks for.
        [Fact]
        public void ZonesWizard_DistanceZoneSizes_GoToTheHandlerInKilometres()
        {
            Layer shops = Shops("Zone sizes");
            SymeLor.GeoMarketing.Api.GeoLengthUnit unit = _started.App.Settings.DistanceDisplayUnits;
            _started.App.Settings.DistanceDisplayUnits = SymeLor.GeoMarketing.Api.GeoLengthUnit.Kilometer;
            try
            {
                using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ZonesWizard", true), Any, null, new object[] { _started.App.Project }, null))
                using (Control step = (Control)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ZonesNumberAndSizes", true), true))
                {
                    object handler = Field(wizard, "_ZoneHandler");
                    step.GetType().GetProperty("ZoneHandler").SetValue(step, handler);
                    handler.GetType().GetProperty("LocationLayer").SetValue(handler, shops);
                    handler.GetType().GetProperty("CreateTimeZones").SetValue(handler, false);
                    Call(step, "ZonesNumberAndSizes_ShowStep", step, null);
                    ((FarPoint.Win.Spread.FpSpread)Field(step, "fpSpread1")).ActiveSheet.Cells[0, 1].Value = 1.5;
                    Call(step, "ZonesNumberAndSizes_ValidateStep", step, new System.ComponentModel.CancelEventArgs());
                    Assert.Equal(new[] { 1.5 }, (double[])handler.GetType().GetProperty("Bounds").GetValue(handler));
                }
            }
            finally
            {
                _started.App.Settings.DistanceDisplayUnits = unit;
            }
        }

        // J42 with data from a point layer: customers 1, 2, 4 and 8 at km 0.5, 2, 4.5 and 6 of the road go
        // into the 2 and 4 km distance zones of a shop at km 3 (2 + 4 within 2 km, 1 + 8 in the ring
        // round it), by the columns of the data step that pick takes, copied or linked, into a new zone layer
        // or the existing one given; the sums of the zones.
        object[] PointDataAddedUpInZones(Func<ImportColumnMatching[], ImportColumnMatching[]> pick, bool linked = false, bool cancel = false, Layer existing = null)
        {
            using (new BackgroundTown(_started))
            {
                Project project = _started.App.Project;
                string unique = Guid.NewGuid().ToString("N");
                Layer shop = project.NewLayer("Shop " + unique, LayerType.Point, null), customers = project.NewLayer("Customers " + unique, LayerType.Point, null);
                project.LoadResource(shop);
                project.LoadResource(customers);
                shop.AddGeoObject(new[] { BackgroundTown.At(3) });
                Column name = customers.InsertColumn("Name", LayerColumnType.String, -1, 10), value = customers.InsertColumn("Value", LayerColumnType.Double, -1, 0);
                double[] kms = { 0.5, 2, 4.5, 6 };
                for (int i = 0; i < kms.Length; i++)
                {
                    int o = customers.AddGeoObject(new[] { BackgroundTown.At(kms[i]) });
                    customers.SetValue(o, name.Index, "C" + i);
                    customers.SetValue(o, value.Index, (double)(1 << i));
                }
                using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ZonesWizard", true), Any, null, new object[] { project }, null))
                using (Control step = (Control)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ZonesImportData", true), true))
                {
                    object handler = Field(wizard, "_ZoneHandler");
                    Action<string, object> set = (property, v) => handler.GetType().GetProperty(property).SetValue(handler, v);
                    set("LocationLayer", shop);
                    set("TargetLayer", existing);   // null: a new zone layer, as the start step sets it
                    set("LocationNameColumnKey", shop.IdColumn.Key);
                    set("RoutingProviders", _started.App.RouterApi.GetProviders());
                    set("CreateTimeZones", false);
                    set("Bounds", new[] { 2.0, 4.0 });
                    set("Brushes", new[] { new RgBrush(Color.Red), new RgBrush(Color.Blue) });
                    set("ImportData", true);
                    set("LinkColumns", linked);
                    set("ImportSourceLayer", customers);
                    set("ImportColumnMatching", pick((ImportColumnMatching[])Call(step, "GetColumns", customers)));
                    Assert.True((bool)Call(handler, "Execute", new SymeLor.GeoMarketing.Gui.ProgressControl()));
                    Layer zones = (Layer)handler.GetType().GetProperty("TargetLayer").GetValue(handler);
                    int sum = zones.Columns.GetFirstColumnWithName("Value").Index;
                    // reading the sums computes the links; the finished step reads none
                    object[] sums = cancel ? null : Enumerable.Range(0, zones.ObjectCount).Select(i => zones.GetValue(i, sum)).ToArray();
                    Call(handler, cancel ? "Rollback" : "Commit");   // Cancel at the finished step rolls back
                    Call(handler, "Close");
                    return sums;
                }
            }
        }

        [Fact]
        public void ZonesWizard_AddsUpThePointDataInTheZonesHoldingThePoints()
        {
            Assert.Equal(new object[] { 6.0, 9.0 }, PointDataAddedUpInZones(columns => columns.Where(c => c.SourceColumnName == "Value").ToArray()));
        }

        // Linked (the data step's default), the zones' columns sum the points that lie in them.
        [Fact]
        public void ZonesWizard_LinksThePointDataIntoTheZonesHoldingThePoints()
        {
            Assert.Equal(new object[] { 6.0, 9.0 }, PointDataAddedUpInZones(columns => columns.Where(c => c.SourceColumnName == "Value").ToArray(), true));
        }

        // Cancel at the finished step after linking the point data rolls the new zone layer back.
        [Fact]
        public void ZonesWizard_CancelledAfterLinkingThePointData_RollsTheZonesBack()
        {
            int layers = _started.App.Project.Layers.Count, relations = _started.App.Project.Relations.Count;
            PointDataAddedUpInZones(columns => columns.Where(c => c.SourceColumnName == "Value").ToArray(), true, true);
            Assert.Equal(new[] { layers + 2, relations }, new[] { _started.App.Project.Layers.Count, _started.App.Project.Relations.Count });   // no zones, no links to them
        }

        // The same into an existing zone layer: the relations the run made go too, the layer keeps its columns.
        [Fact]
        public void ZonesWizard_CancelledAfterLinkingThePointDataIntoAnExistingZoneLayer_LeavesNoRelations()
        {
            Project project = _started.App.Project;
            Layer zones = project.NewLayer("Zones " + Guid.NewGuid().ToString("N"), LayerType.Polygon, null);
            project.LoadResource(zones);
            int relations = project.Relations.Count, columns = zones.Columns.Count;
            PointDataAddedUpInZones(all => all.Where(c => c.SourceColumnName == "Value").ToArray(), true, true, zones);
            Assert.Equal(new[] { relations, columns }, new[] { project.Relations.Count, zones.Columns.Count });
        }

        // J42 with the zone sizes from a column: shops at km 2 and 7 of the road with sizes 1 and 3 km
        // get a zone each, of their own size.
        [Fact]
        public void ZonesWizard_ZoneSizesFromAColumn_GiveEachShopAZoneOfItsOwnSize()
        {
            using (new BackgroundTown(_started))
            {
                Project project = _started.App.Project;
                Layer shops = project.NewLayer("Sized shops " + Guid.NewGuid().ToString("N"), LayerType.Point, null);
                project.LoadResource(shops);
                Column size = shops.InsertColumn("Size", LayerColumnType.Double, -1, 0);
                shops.SetValue(shops.AddGeoObject(new[] { BackgroundTown.At(2) }), size.Index, 1.0);
                shops.SetValue(shops.AddGeoObject(new[] { BackgroundTown.At(7) }), size.Index, 3.0);
                using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ZonesWizard", true), Any, null, new object[] { project }, null))
                {
                    object handler = Field(wizard, "_ZoneHandler");
                    Action<string, object> set = (property, v) => handler.GetType().GetProperty(property).SetValue(handler, v);
                    set("LocationLayer", shops);
                    set("TargetLayer", null);   // a new zone layer, as the start step sets it
                    set("LocationNameColumnKey", shops.IdColumn.Key);
                    set("RoutingProviders", _started.App.RouterApi.GetProviders());
                    set("CreateTimeZones", false);
                    set("Bounds", new[] { 0.0 });
                    set("UseZoneBoundsColumns", true);
                    set("ZoneBoundsColumnKeys", new[] { size.Key });
                    set("Brushes", new[] { new RgBrush(Color.Red) });
                    Assert.True((bool)Call(handler, "Execute", new SymeLor.GeoMarketing.Gui.ProgressControl()));
                    Layer zones = (Layer)handler.GetType().GetProperty("TargetLayer").GetValue(handler);
                    int bound = (int)Field(handler, "_ZoneColIndex");
                    // each zone's size and its extent along the road (km)
                    Func<int, double> length = i => { int[] y = zones.GetGeoObjectCoordinates(i).SelectMany(r => r).Select(p => p.Y).ToArray(); return Math.Round((y.Max() - y.Min()) / (double)BackgroundTown.Km); };
                    Assert.Equal(new[] { "1 2", "3 6" }, Enumerable.Range(0, zones.ObjectCount).Select(i => Convert.ToDouble(zones.GetValue(i, bound)) + " " + length(i)).OrderBy(v => v).ToArray());
                    Call(handler, "Commit");
                    Call(handler, "Close");
                }
            }
        }

        // The data step offers only columns that can be added up: with all it offers, a text column
        // among them, the zones still get their sums.
        [Fact]
        public void ZonesWizard_WithAllTheColumnsTheDataStepOffers_AddsUpThePointData()
        {
            Assert.Equal(new object[] { 6.0, 9.0 }, PointDataAddedUpInZones(columns => columns));
        }

        // J42 (zones) and J41 (circles): an area layer chosen on the data step (the list starts on one when the project
        // has any) hid the link option, and a point layer chosen next left it hidden, so the point data was copied, not linked.
        [Theory]
        [InlineData("ZonesWizard", "_ZoneHandler", "ZonesImportData")]
        [InlineData("CircleWizard", "_CreateCirclesHandler", "CirclesImportData")]
        public void DataStep_PointLayerChosenAfterAnAreaLayer_OffersToLinkItsData(string wizardType, string handlerField, string stepKey)
        {
            Project project = _started.App.Project;
            string unique = Guid.NewGuid().ToString("N");
            Layer shop = Shops("Shop " + unique), areas = project.NewLayer("Areas " + unique, LayerType.Polygon, null), customers = project.NewLayer("Customers " + unique, LayerType.Point, null);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard." + wizardType, true), Any, null, new object[] { project }, null))
            {
                object handler = Field(wizard, handlerField);
                handler.GetType().GetProperty("LocationLayer").SetValue(handler, shop);
                wizard.Show();
                MethodInfo show = Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.BaseWizard", true).GetMethod("ShowStep", Any);
                show.Invoke(wizard, new[] { stepKey, Enum.Parse(show.GetParameters()[1].ParameterType, "NextStep") });
                object step = wizard.GetType().GetProperty("CurrentStep", Any).GetValue(wizard);
                ComboBox source = (ComboBox)Field(step, "cbImportSourceLayer");
                source.SelectedItem = areas;
                source.SelectedItem = customers;
                bool offered = ((CheckBox)Field(step, "ckbLinked")).Visible;
                Call(handler, "Rollback");      // the new zone or circle layer the step made goes again
                Assert.True(offered);
            }
        }

        // Next on the wizard's steps until one of the given type shows, then Cancel; the step types passed
        // on the way. A message or an error dialog on the way is closed and the walk goes on. workable:
        // each step passed shows every control inside, uncovered and readable.
        static string Walk(System.Windows.Forms.Form wizard, string lastStep, bool finish = false, bool workable = false)
        {
            string steps = "";
            ModalDialogs.Close("frmUnexpectedException", () => ModalDialogs.Close("MessageBoxForm", delegate
            {
                wizard.Show();
                System.Windows.Forms.Button next = (System.Windows.Forms.Button)Field(wizard, "next");
                for (int i = 0; i < 6 && !steps.EndsWith(lastStep); i++)
                {
                    steps += (steps == "" ? "" : " ") + wizard.GetType().GetProperty("CurrentStep", Any).GetValue(wizard).GetType().Name;
                    if (!steps.EndsWith(lastStep))
                    {
                        if (workable)
                            Workable.Assert((System.Windows.Forms.Control)Field(wizard, "panelStep"));
                        next.PerformClick();
                    }
                }
                if (finish)
                {
                    next.PerformClick();
                    return;
                }
                // cancelled: the wizard rolls back what its steps began
                wizard.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                wizard.Close();
            }));
            return steps;
        }

        // J41 as the CalculateCircles tool opens it: its steps go on to the finished step.
        [Fact]
        public void CircleWizard_GoesThroughItsStepsToFinished()
        {
            _started.NewProject();      // the first point layer is the source: no empty one left by another test
            Shops("Circle steps");
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.CircleWizard", true), Any, null, new object[] { _started.App.Project }, null))
                Assert.Equal("CirclesStart CirclesChooseRadius CirclesImportData CreateCirclesFinished", Walk(wizard, "CreateCirclesFinished", workable: true));
        }

        // J41: back from the data step (which makes the new circle layer) to the first step, and
        // an existing area layer chosen for the circles: the new layer goes again (it stayed in
        // the project, empty, beside the chosen one).
        [Fact]
        public void CircleWizard_BackToAnExistingCircleLayer_TakesOutTheNewLayer()
        {
            _started.NewProject();
            Shops("Circle centres");
            Layer areas = _started.App.Project.NewLayer("Circle areas", LayerType.Polygon, null);
            int before = _started.App.Project.Layers.Count;
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.CircleWizard", true), Any, null, new object[] { _started.App.Project }, null))
            {
                wizard.Show();
                Button next = (Button)Field(wizard, "next"), back = (Button)Field(wizard, "back");
                next.PerformClick();
                next.PerformClick();
                Assert.Equal(before + 1, _started.App.Project.Layers.Count);
                back.PerformClick();
                back.PerformClick();
                ((ComboBox)Find(wizard, "cbTargetLayer")).SelectedItem = areas;
                next.PerformClick();
                Assert.Equal("CirclesChooseRadius", Steps(wizard));
                Assert.Equal(before, _started.App.Project.Layers.Count);
                wizard.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                wizard.Close();
            }
        }

        // J42: back from the data step (which makes the new zone layer) to the first step, and an
        // existing area layer chosen for the zones: the new layer goes again (it stayed, empty).
        [Fact]
        public void ZonesWizard_BackToAnExistingZoneLayer_TakesOutTheNewLayer()
        {
            _started.NewProject();
            using (new BackgroundTown(_started))
            {
                Project project = _started.App.Project;
                Layer shops = project.NewLayer("Zone centres", LayerType.Point, null);
                project.LoadResource(shops);
                shops.AddGeoObject(new[] { BackgroundTown.At(2) });
                Layer areas = project.NewLayer("Zone areas", LayerType.Polygon, null);
                int before = project.Layers.Count;
                using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ZonesWizard", true), Any, null, new object[] { project }, null))
                {
                    wizard.Show();
                    Button next = (Button)Field(wizard, "next"), back = (Button)Field(wizard, "back");
                    for (int i = 0; i < 4; i++)
                        next.PerformClick();
                    Assert.Equal("ZonesImportData", Steps(wizard));
                    Assert.Equal(before + 1, project.Layers.Count);
                    for (int i = 0; i < 4; i++)
                        back.PerformClick();
                    ((ComboBox)Find(wizard, "cbTargetLayer")).SelectedItem = areas;
                    next.PerformClick();
                    Assert.Equal(before, project.Layers.Count);
                    wizard.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    wizard.Close();
                }
            }
        }

        // J42 as the CalculateZones tool opens it: the wizard makes its steps, up to the finished one, and
        // shows the first (the next ones need a routing provider).
        [Fact]
        public void ZonesWizard_MakesItsSteps()
        {
            Shops("Zone steps");
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ZonesWizard", true), Any, null, new object[] { _started.App.Project }, null))
            {
                Assert.Equal("ZonesStart", Walk(wizard, "ZonesStart"));
                Assert.NotNull(Call(wizard, "GetStep", "ZonesFinished"));
            }
        }

        // J38 as the MapLayoutGenerator tool opens it: its steps go on to the step that generates, and
        // Finish keeps one layout per object of the cut layer.
        [Fact]
        public void LayoutGenerator_MakesOneLayoutPerObject()
        {
            object gm = Gui.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.LayoutGenerator", true), Any, null, new[] { gm }, null))
            {
                wizard.GetType().GetProperty("SourceMap").SetValue(wizard, Show(Shops("Generated")).Map);
                int layouts = _started.App.Project.Layouts.Count;
                Assert.Equal("ChooseActions SelectTargetFolder LayoutsToCreate GeneratorExecute", Walk(wizard, "GeneratorExecute", true));
                Assert.Equal(layouts + 3, _started.App.Project.Layouts.Count);
            }
        }

        // J38 on its folder step: a new folder left without finishing its name, then Delete, takes the folder
        // out again (its marker tag was cast to a project folder: an error window, and the folder stayed).
        [Fact]
        public void LayoutGenerator_NewFolderNotYetNamed_IsDeleted()
        {
            object gm = Gui.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.LayoutGenerator", true), Any, null, new[] { gm }, null))
            {
                wizard.GetType().GetProperty("SourceMap").SetValue(wizard, Show(Shops("Folders")).Map);
                wizard.Show();
                ((Button)Field(wizard, "next")).PerformClick();
                Pump();
                object step = wizard.GetType().GetProperty("CurrentStep", Any).GetValue(wizard);
                Infragistics.Win.UltraWinTree.UltraTree tree = (Infragistics.Win.UltraWinTree.UltraTree)Field(step, "tvLayouts");
                Call(step, "button1_Click", null, EventArgs.Empty);
                Infragistics.Win.UltraWinTree.UltraTreeNode folder = tree.Nodes[0].Nodes.Cast<Infragistics.Win.UltraWinTree.UltraTreeNode>().Single(n => n.Tag is string);
                folder.EndEdit(true);   // the name edit left with Escape
                tree.SelectedNodes.Clear();
                folder.Selected = true;
                int errors = ModalDialogs.Close("frmUnexpectedException", () => Call(step, "button2_Click", null, EventArgs.Empty));
                Assert.Equal(new object[] { 0, false }, new object[] { errors, tree.Nodes[0].Nodes.Contains(folder) });
                wizard.DialogResult = DialogResult.Cancel;
                wizard.Close();
            }
        }

        // J38 with no cut layer, so the layouts step lists no rows: its scale button does nothing (it read
        // the first row's scale and threw out of the click)
        [Fact]
        public void LayoutGenerator_ScaleButtonOnAnEmptyList_DoesNothing()
        {
            object gm = Gui.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.LayoutGenerator", true), Any, null, new[] { gm }, null))
            {
                wizard.GetType().GetProperty("SourceMap").SetValue(wizard, SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap);
                wizard.Show();
                object step = Call(wizard, "GetStep", "LayoutsToCreate");
                Assert.Equal(0, ((FarPoint.Win.Spread.SheetView)Field(step, "fpSpread1_Sheet1")).RowCount);
                Call(step, "btnScale_Click", null, EventArgs.Empty);
            }
        }

        // J38 with the layouts fused: they become the pages of one layout, each with its object's map (their
        // sections were appended with their settings only, so the pages after the first were empty)
        [Fact]
        public void LayoutGenerator_FusingTheLayouts_KeepsEachObjectsMapOnItsPage()
        {
            Project project = _started.App.Project;
            object gm = Gui.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.LayoutGenerator", true), Any, null, new[] { gm }, null))
            {
                wizard.GetType().GetProperty("SourceMap").SetValue(wizard, Show(Shops("Fused")).Map);
                int layouts = project.Layouts.Count;
                wizard.Show();
                ((CheckBox)Field(Call(wizard, "GetStep", "ChooseActions"), "ckbFusionLayouts")).Checked = true;
                Walk(wizard, "GeneratorExecute", true);
                Assert.Equal(layouts + 1, project.Layouts.Count);
                Layout fused = project.Layouts[layouts];
                project.LoadResource(fused);
                Assert.Equal(3, fused.AllMaps.Length);
                project.CloseResource(fused);
            }
        }

        // J38 with a layout template: its step lists the template's text, which matched to a text column shows
        // each object's value in its layout (the step deleted the template it had opened to read, which an open
        // layout refuses: an error window, and no element to match)
        [Fact]
        public void LayoutGenerator_WithATemplate_WritesEachObjectsValueIntoTheTemplatesText()
        {
            Project project = _started.App.Project;
            Layout template = project.NewLayout("Template", null, new Size(21000, 29700), false);
            project.LoadResource(template);
            template.GetFirstPage().AddText(new RECTANGLE(1000, 28000, 15000, 26000), "TITLE", new RgFont());
            string file = Path.Combine(_started.Dir, "template.rlt");
            using (FileStream stream = File.Create(file))
                Assert.True(project.ExportLayout(template, stream, true, false, "Template"));
            project.CloseResource(template);
            object gm = Gui.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.LayoutGenerator", true), Any, null, new[] { gm }, null))
            {
                Layer shops = Shops("Templated");
                Column town = shops.InsertColumn("Town", LayerColumnType.String, -1, 20);
                shops.BeginSetValues(new[] { town });
                for (int i = 0; i < 3; i++)
                    shops.SetValue(i, town.Index, "Town " + i);
                shops.EndSetValues();
                wizard.GetType().GetProperty("SourceMap").SetValue(wizard, Show(shops).Map);
                int layouts = project.Layouts.Count;
                Func<object> step = () => wizard.GetType().GetProperty("CurrentStep", Any).GetValue(wizard);
                Button next = (Button)Field(wizard, "next");
                wizard.Show();
                while (step().GetType().Name != "LayoutsToCreate")
                    next.PerformClick();
                FarPoint.Win.Spread.SheetView rows = (FarPoint.Win.Spread.SheetView)Field(step(), "fpSpread1_Sheet1");
                for (int i = 0; i < rows.RowCount; i++)
                    rows.Cells[i, 3].Value = file;      // as its Template... button sets them
                next.PerformClick();
                ListBox elements = (ListBox)Field(step(), "lbElementList");
                Assert.Single(elements.Items);
                elements.SelectedIndex = 0;
                ComboBox column = (ComboBox)Field(step(), "cbColumn");
                column.SelectedIndex = column.Items.Cast<object>().ToList().FindIndex(c => c.ToString().Contains("Town"));
                next.PerformClick();
                Assert.Equal(new[] { "Town 0", "Town 1", "Town 2" }, Enumerable.Range(layouts, 3).Select(i => project.Layouts[i].GetFirstPage())
                    .Select(p => Enumerable.Range(0, p.ElementCount).Select(p.Element).OfType<TextElement>().Single().Text));
            }
        }

        // J38 with the HTML export: its click step offers the area layer the layouts are cut by (it left
        // the area layers out, so a map of areas offered none, and its Next ended in an error window)
        [Fact]
        public void LayoutGenerator_HtmlExport_OffersTheAreaLayerToClick()
        {
            Project project = _started.App.Project;
            Layer areas = project.NewLayer("Clickable areas", LayerType.Polygon, null);
            project.LoadResource(areas);
            for (int x = 8000000; x < 8400000; x += 200000)
                areas.AddGeoObject(new[] { new Point(x, 50000000), new Point(x + 200000, 50000000), new Point(x + 200000, 50200000), new Point(x, 50200000), new Point(x, 50000000) });
            MapLayer shown = Show(areas);
            object gm = Gui.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.LayoutGenerator", true), Any, null, new[] { gm }, null))
            {
                wizard.GetType().GetProperty("SourceMap").SetValue(wizard, shown.Map);
                Func<object> step = () => wizard.GetType().GetProperty("CurrentStep", Any).GetValue(wizard);
                Button next = (Button)Field(wizard, "next");
                wizard.Show();
                ((CheckBox)Field(step(), "ckbCreateLayouts")).Checked = false;
                ((CheckBox)Field(step(), "ckbHtmlExport")).Checked = true;
                for (int i = 0; i < 5 && step().GetType().Name != "HtmlBitmapAndFolder"; i++)
                    next.PerformClick();
                ((TextBox)Field(step(), "tbFolder")).Text = _started.Dir;
                next.PerformClick();
                Assert.Equal("HtmlClickActions", step().GetType().Name);
                Assert.Contains(((ComboBox)Field(step(), "cbLayer")).Items.Cast<MapLayer>(), m => m.Key == shown.Key);
                wizard.DialogResult = DialogResult.Cancel;
                wizard.Close();
            }
        }

        // J38: the layout generator's HTML export (no layouts) of the map into the folder, its steps' defaults
        // taken up to the last step, whose Next (finish) the caller presses
        void GenerateHtml(Map map, string folder, Action<Action> last)
        {
            Directory.CreateDirectory(folder);
            WithLayoutGenerator(map, (step, next) =>
            {
                ((CheckBox)Field(step(), "ckbCreateLayouts")).Checked = false;
                ((CheckBox)Field(step(), "ckbHtmlExport")).Checked = true;
                for (int j = 0; j < 5 && step().GetType().Name != "HtmlBitmapAndFolder"; j++)
                    next.PerformClick();
                ((TextBox)Field(step(), "tbFolder")).Text = folder;
                next.PerformClick();
                next.PerformClick();
                Assert.Equal("GeneratorExecute", step().GetType().Name);
                last(() => next.PerformClick());
            });
        }

        // The layout generator shown for the map: the body gets its current step and its Next button
        void WithLayoutGenerator(Map map, Action<Func<object>, Button> body)
        {
            object gm = Gui.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", Any | BindingFlags.Static).GetValue(null);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.LayoutGenerator", true), Any, null, new[] { gm }, null))
            {
                wizard.GetType().GetProperty("SourceMap").SetValue(wizard, map);
                Func<object> step = () => wizard.GetType().GetProperty("CurrentStep", Any).GetValue(wizard);
                Button next = (Button)Field(wizard, "next");
                wizard.Show();
                body(step, next);
            }
        }

        // J38 with the HTML export from a layout whose window shows only its map: the start page's areas lie
        // where the page shows its objects, as when the window shows the page (it drew just that map in the
        // window's extent)
        [Fact]
        public void LayoutGenerator_HtmlExport_OfAWindowShowingOnlyItsMap_MapsTheAreasOnThePage()
        {
            string[] pages = new string[2];
            for (int i = 0; i < 2; i++)
            {
                _started.NewProject();
                Project project = _started.App.Project;
                Layer areas = project.NewLayer("Areas", LayerType.Polygon, null);
                project.LoadResource(areas);
                for (int x = 8000000; x < 8400000; x += 200000)
                    areas.SetValue(areas.AddGeoObject(new[] { new Point(x, 50000000), new Point(x + 200000, 50000000), new Point(x + 200000, 50200000), new Point(x, 50200000), new Point(x, 50000000) }), areas.IdColumn.Index, "A" + x);
                Map map = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap;
                map.WorkLayer = map.InsertSorted(areas);
                ((SymeLor.GeoMarketing.RegioControls.LayoutControl)SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedLayoutControl).MaximizeActiveMap(i == 1);
                string folder = Path.Combine(_started.Dir, "html" + i);
                GenerateHtml(map, folder, finish => finish());
                pages[i] = string.Join("\n", File.ReadAllLines(Path.Combine(folder, "index.htm")).Where(l => l.Contains("<area")));
            }
            Assert.Contains("<area", pages[0]);
            Assert.Equal(pages[0], pages[1]);
        }

        // J38 with the HTML export on a map with a line layer above its areas: the click step offers the
        // areas, not the roads (the image map outlines only areas and points; the roads ended in the index
        // page warning, with the start page and the first object's page cut off and no other page)
        [Fact]
        public void LayoutGenerator_HtmlExport_UnderALineLayer_WritesEveryObjectsPage()
        {
            Project project = _started.App.Project;
            Map map = ShownSquares(project, "Squares", "S");
            Layer roads = project.NewLayer("Roads", LayerType.Line, null);
            project.LoadResource(roads);
            roads.AddGeoObject(new[] { new Point(8000000, 50000000), new Point(8600000, 50200000) });
            map.Layout.StartTransaction("TA_Map_AddLayer");
            map.ElementRoot.InsertLayer(roads, -1);
            map.Layout.CommitTransaction();
            string folder = Path.Combine(_started.Dir, "htmlUnderRoads");
            GenerateHtml(map, folder, finish => Assert.Equal(0, ModalDialogs.Close("MessageBoxForm", finish)));
            string index = File.ReadAllText(Path.Combine(folder, "index.htm"));
            Assert.All(new[] { "S0", "S1", "S2" }, name =>
            {
                Assert.Contains("./" + name + "/index.htm", index);
                Assert.Contains("</map>", File.ReadAllText(Path.Combine(folder, name, "index.htm")));
            });
        }

        // Three squares side by side, named prefix0 to prefix2, shown on the active map
        private Map ShownSquares(Project project, string name, string prefix)
        {
            Layer squares = project.NewLayer(name, LayerType.Polygon, null);
            project.LoadResource(squares);
            for (int i = 0; i < 3; i++)
                squares.SetValue(squares.AddGeoObject(new[] { new Point(8000000 + 200000 * i, 50000000), new Point(8200000 + 200000 * i, 50000000), new Point(8200000 + 200000 * i, 50200000), new Point(8000000 + 200000 * i, 50200000), new Point(8000000 + 200000 * i, 50000000) }), squares.IdColumn.Index, prefix + i);
            return Show(squares).Map;
        }

        // J38 with layouts and the HTML export, the first object's template not being a layout template: the
        // other objects' layouts get their pages, linked from the start page (the layouts were paired with the
        // objects by position: the start page ran past the layouts made, an error window and no pages)
        [Fact]
        public void LayoutGenerator_HtmlExport_WithAnObjectWhoseTemplateFails_WritesTheOthersPages()
        {
            Project project = _started.App.Project;
            Map map = ShownSquares(project, "Templated squares", "T");
            string notATemplate = Path.Combine(_started.Dir, "notATemplate.rlt");
            File.WriteAllText(notATemplate, "no layout");
            string folder = Path.Combine(_started.Dir, "htmlFailedTemplate");
            Directory.CreateDirectory(folder);
            WithLayoutGenerator(map, (step, next) =>
            {
                ((CheckBox)Field(step(), "ckbHtmlExport")).Checked = true;
                while (step().GetType().Name != "LayoutsToCreate")
                    next.PerformClick();
                ((FarPoint.Win.Spread.SheetView)Field(step(), "fpSpread1_Sheet1")).Cells[0, 3].Value = notATemplate;
                ModalDialogs.Close("MessageBoxForm", () =>
                {
                    for (int j = 0; j < 5 && step().GetType().Name != "HtmlBitmapAndFolder"; j++)
                        next.PerformClick();
                });
                ((TextBox)Field(step(), "tbFolder")).Text = folder;
                next.PerformClick();
                // the step before the last runs the generator; it tells that the template is none
                Assert.Equal(1, ModalDialogs.Close("MessageBoxForm", () => next.PerformClick()));
                Assert.Equal("GeneratorExecute", step().GetType().Name);
                next.PerformClick();
            });
            string index = File.ReadAllText(Path.Combine(folder, "index.htm"));
            Assert.All(new[] { "T1", "T2" }, name =>
            {
                Assert.Contains("./" + name + "/index.htm", index);
                Assert.Contains("</map>", File.ReadAllText(Path.Combine(folder, name, "index.htm")));
            });
        }

        // J35: the export wizard's graphic step writes the layout's page as a PNG file.
        [Fact]
        public void ExportWizard_WritesALayoutAsPng()
        {
            Layout layout = Show(Shops("Exported")).Map.Layout;
            string folder = Path.Combine(_started.Dir, "export");
            Directory.CreateDirectory(folder);
            Type wizardType = Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ExportWizard", true);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(wizardType, Any, null, new[] { _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui) }, null))
            {
                wizardType.GetProperty("CurrentLayout").SetValue(wizard, layout);
                wizard.Show();
                object step = Call(wizard, "GetStep", "ExportLayoutAsGraphic");
                step.GetType().GetProperty("FormatIndex").SetValue(step, 0);
                step.GetType().GetProperty("TargetFolder").SetValue(step, folder);
                step.GetType().GetProperty("Dpi").SetValue(step, 20);
                string file = (string)Call(step, "Export", layout);
                byte[] png = File.ReadAllBytes(file);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { png[0], png[1], png[2], png[3] });
                using (Bitmap bitmap = new Bitmap(file))
                    Assert.Equal(new Size(165, 234), bitmap.Size);      // A4 at 20 dpi
            }
        }

        // J35: the export wizard opens with the layout as a picture chosen and describes that choice (it described the
        // layer table's export, which was not chosen)
        [Fact]
        public void ExportWizard_OpensDescribingTheChosenPictureExport()
        {
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ExportWizard", true), Any, null, new[] { _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui) }, null))
            {
                wizard.GetType().GetProperty("CurrentProject").SetValue(wizard, _started.App.Project);
                wizard.Show();
                object step = Call(wizard, "GetStep", "ChooseAction");
                Assert.True(((RadioButton)Field(step, "rbGraphic")).Checked);
                object strings = Gui.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("StringTable", Any | BindingFlags.Static).GetValue(null);
                Assert.Equal(strings.GetType().GetMethod("Get", new[] { typeof(string), typeof(object[]) }).Invoke(strings, new object[] { "ExportAsGraphicDescription", new object[0] }), ((Label)Field(step, "lblDescription")).Text);
            }
        }

        // J35 for a layout whose window is closed: the graphic step's Next loads it for its picture and closes it again.
        [Fact]
        public void ExportWizard_WritesAClosedLayoutAsPng()
        {
            Layout layout = Show(Shops("ExportedClosed")).Map.Layout;
            layout.Save();
            _started.App.Project.CloseResource(layout);
            Assert.True(new FileInfo(ExportAsPng(layout, "exportclosed", 20)).Length > 0);
            Assert.False(layout.IsLocalOpen);
        }

        // The export wizard's steps as the user goes through them with Next for a layout as a PNG
        // at the given resolution into a new folder; returns the file written.
        string ExportAsPng(Layout layout, string folderName, int dpi)
        {
            string folder = Path.Combine(_started.Dir, folderName);
            Directory.CreateDirectory(folder);
            Type wizardType = Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ExportWizard", true);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(wizardType, Any, null, new[] { _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui) }, null))
            {
                wizardType.GetProperty("CurrentProject").SetValue(wizard, _started.App.Project);
                wizardType.GetProperty("CurrentLayout").SetValue(wizard, layout);
                wizard.Show();
                System.Windows.Forms.Button next = (System.Windows.Forms.Button)Field(wizard, "next");
                ((System.Windows.Forms.RadioButton)Field(Call(wizard, "GetStep", "ChooseAction"), "rbGraphic")).Checked = true;
                next.PerformClick();
                next.PerformClick();
                object step = Call(wizard, "GetStep", "ExportLayoutAsGraphic");
                step.GetType().GetProperty("FormatIndex").SetValue(step, 0);
                step.GetType().GetProperty("TargetFolder").SetValue(step, folder);
                step.GetType().GetProperty("Dpi").SetValue(step, dpi);
                // the error window "Resource not loaded" fails the call
                Assert.Equal(0, ModalDialogs.Close("MessageBoxForm", () => next.PerformClick()));
            }
            return Path.Combine(folder, layout.Name + ".png");
        }

        // J35/J66: the picture step and the layer table step start in the export folder of Options > Directories.
        [Fact]
        public void ExportWizard_PictureAndLayerTableSteps_StartInTheExportFolder()
        {
            Layer layer = Shops("ExportFolder");
            Layout layout = Show(layer).Map.Layout;
            string old = _started.App.Settings.ExportPath, folder = Path.Combine(_started.Dir, "exportfolder") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ExportLayoutAsGraphic", true).GetField("_LastFolder", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);    // no folder picked yet in the session
            _started.App.Settings.ExportPath = folder;
            try
            {
                foreach (string action in new[] { "rbGraphic", "rbText" })
                    using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ExportWizard", true), Any, null, new[] { _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui) }, null))
                    {
                        wizard.GetType().GetProperty("CurrentProject").SetValue(wizard, _started.App.Project);
                        wizard.GetType().GetProperty("CurrentLayout").SetValue(wizard, layout);
                        wizard.GetType().GetProperty("CurrentLayer").SetValue(wizard, layer);
                        wizard.Show();
                        System.Windows.Forms.Button next = (System.Windows.Forms.Button)Field(wizard, "next");
                        ((System.Windows.Forms.RadioButton)Field(Call(wizard, "GetStep", "ChooseAction"), action)).Checked = true;
                        next.PerformClick();
                        if (action == "rbGraphic")
                        {
                            next.PerformClick();
                            object step = Call(wizard, "GetStep", "ExportLayoutAsGraphic");
                            Assert.Equal(folder, step.GetType().GetProperty("TargetFolder").GetValue(step));
                        }
                        else
                        {
                            object step = Call(wizard, "GetStep", "ExportLayertable");
                            Assert.Equal(Path.Combine(folder, "ExportFolder.csv"), step.GetType().GetProperty("FileName").GetValue(step));
                        }
                    }
            }
            finally
            {
                _started.App.Settings.ExportPath = old;
            }
        }

        // J35 on a new machine: the layer table step writes the file it proposes into the default export folder, which the start makes.
        [Fact]
        public void ExportWizard_LayerTableStep_WritesIntoTheDefaultExportFolder()
        {
            Layer layer = Shops("DefaultFolder");
            string file = Path.Combine(_started.App.Settings.ExportPath, "DefaultFolder.csv");
            try
            {
                using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ExportWizard", true), Any, null, new[] { _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui) }, null))
                {
                    wizard.GetType().GetProperty("CurrentProject").SetValue(wizard, _started.App.Project);
                    wizard.GetType().GetProperty("CurrentLayer").SetValue(wizard, layer);
                    wizard.Show();
                    System.Windows.Forms.Button next = (System.Windows.Forms.Button)Field(wizard, "next");
                    ((System.Windows.Forms.RadioButton)Field(Call(wizard, "GetStep", "ChooseAction"), "rbText")).Checked = true;
                    next.PerformClick();
                    next.PerformClick();
                }
                Assert.Equal(4, File.ReadAllLines(file).Length);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // The map's layout in its window, which shows only that map (as a project opens with its map active).
        SymeLor.GeoMarketing.RegioControls.LayoutControl ShowOnlyItsMap(Map map)
        {
            SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.SetResourceVisible(map.Layout, true);
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = (SymeLor.GeoMarketing.RegioControls.LayoutControl)SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.GetLayoutControl(map.Layout);
            lc.ActiveMap = map;
            lc.MaximizeActiveMap(true);
            return lc;
        }

        // J35 while the layout's window shows only its map (as a project opens with its map active):
        // the picture shows the page as the page view does, not the map in the window's extent.
        [Fact]
        public void ExportWizard_WritesThePageAsThePageViewShowsIt_WhileTheWindowShowsOnlyItsMap()
        {
            MapLayer mapLayer = Show(Shops("ExportedMapOnly"));
            Layout layout = mapLayer.Map.Layout;
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = ShowOnlyItsMap(mapLayer.Map);
            string mapView = ExportAsPng(layout, "exportmaponly", 48);
            lc.MaximizeActiveMap(false);
            string pageView = ExportAsPng(layout, "exportpageview", 48);
            SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.SetResourceVisible(layout, false);

            using (Bitmap a = new Bitmap(mapView))
            using (Bitmap b = new Bitmap(pageView))
            {
                Assert.Equal(b.Size, a.Size);
                int differing = 0;
                for (int y = 0; y < a.Height; y++)
                    for (int x = 0; x < a.Width; x++)
                    {
                        Color p = a.GetPixel(x, y), q = b.GetPixel(x, y);
                        if (Math.Abs(p.R - q.R) + Math.Abs(p.G - q.G) + Math.Abs(p.B - q.B) > 96)
                            differing++;
                    }
                Assert.True(differing <= a.Width * a.Height / 1000, differing + " of " + a.Width * a.Height + " pixels differ from the page view's picture");
            }
        }

        // J35 as EMF: libgdiplus records no metafile, so the graphic step refuses with the
        // program's own exception (the step's validation shows it) and writes no file.
        [Fact]
        public void ExportWizard_RefusesEmfUnderLibgdiplus_WithoutWritingAFile()
        {
            Layout layout = Show(Shops("ExportedEmf")).Map.Layout;
            string folder = Path.Combine(_started.Dir, "exportemf");
            Directory.CreateDirectory(folder);
            Type wizardType = Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ExportWizard", true);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(wizardType, Any, null, new[] { _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui) }, null))
            {
                wizardType.GetProperty("CurrentLayout").SetValue(wizard, layout);
                wizard.Show();
                object step = Call(wizard, "GetStep", "ExportLayoutAsGraphic");
                step.GetType().GetProperty("FormatIndex").SetValue(step, 5);
                step.GetType().GetProperty("TargetFolder").SetValue(step, folder);
                TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() => Call(step, "Export", layout));
                Assert.IsType<NotSupportedException>(refused.InnerException);
                Assert.Empty(Directory.GetFiles(folder));
            }
        }

        // J35: the export wizard's clickable-map steps write the page at 96 dpi as a picture and an
        // HTML page with the image map of the shops, as the user goes through them with Next.
        [Fact]
        public void ExportWizard_WritesAClickableHtmlMap()
        {
            MapLayer mapLayer = Show(Shops("Clickable"));
            mapLayer.Map.FitInMap();
            string html = ExportAsHtml(mapLayer.Map, "shops");
            Assert.True(new FileInfo(Path.Combine(_started.Dir, "html", "shops.gif")).Length > 0);
            Assert.Contains("usemap=\"#imgMap\" border=\"0\" width=\"793\" height=\"1122\"", html);
            Assert.Contains("<map id=\"imgMap\"", html);
        }

        // J35: a line layer above the shops is not offered as the clickable layer (the image map
        // outlines only areas and points, a line layer ends in the wizard's index page warning):
        // the page's areas are the shops'.
        [Fact]
        public void ExportWizard_ClickableMapOfShopsUnderALineLayer_HasTheShopsAreas()
        {
            MapLayer mapLayer = Show(Shops("ClickableUnderRoads"));
            Layer roads = _started.App.Project.NewLayer("Roads", LayerType.Line, null);
            _started.App.Project.LoadResource(roads);
            roads.AddGeoObject(new[] { new Point(8500000, 50000000), new Point(8700000, 50100000) });
            mapLayer.Map.Layout.StartTransaction("TA_Map_AddLayer");
            mapLayer.Map.ElementRoot.InsertLayer(roads, -1);
            mapLayer.Map.Layout.CommitTransaction();
            mapLayer.Map.FitInMap();
            Assert.Contains("<area", ExportAsHtml(mapLayer.Map, "underroads"));
        }

        string ExportAsHtml(Map map, string name)
        {
            string file = Path.Combine(_started.Dir, "html", name + ".htm");
            Type wizardType = Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ExportWizard", true);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(wizardType, Any, null, new[] { _started.App.Gui.GetType().GetField("_IGuiManager", Any).GetValue(_started.App.Gui) }, null))
            {
                wizardType.GetProperty("CurrentProject").SetValue(wizard, _started.App.Project);
                wizardType.GetProperty("CurrentLayout").SetValue(wizard, map.Layout);
                wizardType.GetProperty("CurrentMap").SetValue(wizard, map);
                wizard.Show();
                System.Windows.Forms.Button next = (System.Windows.Forms.Button)Field(wizard, "next");
                ((System.Windows.Forms.RadioButton)Field(Call(wizard, "GetStep", "ChooseAction"), "rbHtml")).Checked = true;
                next.PerformClick();
                object step = Call(wizard, "GetStep", "ExportLayoutAsClickableMap");
                Assert.Equal(new Size(793, 1122), step.GetType().GetProperty("ImageSize").GetValue(step));
                // the step proposes the layout's page in the export folder of Options > Directories
                Assert.Equal(Path.Combine(_started.App.Settings.ExportPath, map.Layout.Name + ".htm"), ((System.Windows.Forms.TextBox)Field(step, "tbFilename")).Text);
                ((System.Windows.Forms.TextBox)Field(step, "tbFilename")).Text = file;
                next.PerformClick();
                // a failed export would stop at its warning
                Assert.Equal(0, ModalDialogs.Close("MessageBoxForm", () => next.PerformClick()));
            }
            return File.ReadAllText(file);
        }

        // J35 clickable map while the layout's window shows only its map: the areas are those of the page.
        [Fact]
        public void ExportWizard_WritesTheClickableAreasOfThePage_WhileTheWindowShowsOnlyItsMap()
        {
            MapLayer mapLayer = Show(Shops("ClickableMapOnly"));
            Layout layout = mapLayer.Map.Layout;
            SymeLor.GeoMarketing.RegioControls.LayoutControl lc = ShowOnlyItsMap(mapLayer.Map);
            string mapView = ExportAsHtml(mapLayer.Map, "maponly");
            lc.MaximizeActiveMap(false);
            string pageView = ExportAsHtml(mapLayer.Map, "pageview");
            SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.SetResourceVisible(layout, false);
            Assert.Contains("<area", pageView);
            Assert.Equal(pageView.Replace("pageview", ""), mapView.Replace("maponly", ""));
        }

        // J37: the web application wizard takes the folder and the clickable layer with its columns;
        // its export is licensed (Map.CreateSVG refuses), so the map is written behind the checks,
        // from the wizard's configuration as CreateSVG hands it on, with the shipped templates.
        [Fact]
        public void WebApplicationWizard_WritesTheMapPageAndClickableObjects()
        {
            // the map of the program's window, as the tool exports it
            if (SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap == null)
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.CreateDefaultMap();
            Map map = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap;
            MapLayer mapLayer = map.InsertSorted(Shops("Web"));
            map.FitInMapLayers(mapLayer.Key);
            string folder = Path.Combine(_started.Dir, "web");
            Directory.CreateDirectory(folder);
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.WebApplication.WebApplicationWizard", true), true))
            {
                wizard.Show();
                System.Windows.Forms.Button next = (System.Windows.Forms.Button)Field(wizard, "next");
                next.PerformClick();    // no folder chosen: the step stays
                Assert.Equal("SelectLocalTargetDirectory", wizard.GetType().GetProperty("CurrentStep").GetValue(wizard).GetType().Name);
                Call(wizard, "GetStep", "SelectLocalTargetDirectory").GetType().GetProperty("LocalTargetDirectory").SetValue(Call(wizard, "GetStep", "SelectLocalTargetDirectory"), folder);
                next.PerformClick();
                object columns = wizard.GetType().GetProperty("CurrentStep").GetValue(wizard);
                System.Windows.Forms.CheckedListBox layers = (System.Windows.Forms.CheckedListBox)Field(columns, "clbMapLayers");
                layers.SelectedIndex = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<MapLayer>(layers.Items)).FindIndex(m => m.Key == mapLayer.Key);
                layers.SetItemChecked(layers.SelectedIndex, true);
                ((System.Windows.Forms.CheckBox)Field(columns, "ckbAll")).Checked = true;
                TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() => Call(wizard, "Export"));
                Assert.IsType<NotSupportedException>(refused.InnerException);

                RgSvgLayer config = Assert.Single((RgSvgLayer[])columns.GetType().GetProperty("ClickableMapLayers").GetValue(columns));
                object side = typeof(Map).Assembly.GetType("SymeLor.GeoMarketing.Api.ApiTools", true).GetMethod("ToInterfaces", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(RgSvgLayer) }, null).Invoke(null, new object[] { config });
                Array sides = Array.CreateInstance(side.GetType(), 1);
                sides.SetValue(side, 0);
                object backendMap = typeof(Map).GetProperty("InternalMap", Any).GetValue(map);
                string templates = Path.Combine(Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "SvgTemplates");
                string[] files = (string[])backendMap.GetType().GetMethod("WriteSVG", Any).Invoke(backendMap, new object[] { sides, 96f, 0, false, templates, folder, SvgDynamicMode.FullyStatic });
                Assert.Contains("index.html", files);
                Assert.DoesNotContain("version.txt", files);
                // each shop is a clickable path on its symbol, and the page's data names its sales
                string svg = File.ReadAllText(Path.Combine(folder, "map.svg"));
                Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(svg, "<path id=\"o[0-9_]+\" d=\"M[0-9]+ [0-9]+L").Count);
                string data = File.ReadAllText(Path.Combine(folder, "map_data.js"));
                Assert.Contains("\"140\"", data);
                Assert.Contains("map_data.js", File.ReadAllText(Path.Combine(folder, "index.html")));
            }
        }

        // J37: a layer the user checks in the web application wizard's list is configured at once: it is
        // in the wizard's result and its columns can be chosen (its check came after the save, so it was
        // left out and its editors stayed disabled until it was selected anew).
        [Fact]
        public void WebApplicationWizard_ALayerChecked_IsInTheResultWithItsColumnsOpen()
        {
            if (SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap == null)
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.CreateDefaultMap();
            MapLayer mapLayer = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap.InsertSorted(Shops("WebChecked"));
            using (System.Windows.Forms.Form wizard = (System.Windows.Forms.Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.WebApplication.WebApplicationWizard", true), true))
            {
                wizard.Show();
                Call(wizard, "GetStep", "SelectLocalTargetDirectory").GetType().GetProperty("LocalTargetDirectory").SetValue(Call(wizard, "GetStep", "SelectLocalTargetDirectory"), _started.Dir);
                ((System.Windows.Forms.Button)Field(wizard, "next")).PerformClick();
                object columns = wizard.GetType().GetProperty("CurrentStep").GetValue(wizard);
                System.Windows.Forms.CheckedListBox layers = (System.Windows.Forms.CheckedListBox)Field(columns, "clbMapLayers");
                layers.SelectedIndex = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<MapLayer>(layers.Items)).FindIndex(m => m.Key == mapLayer.Key);
                layers.SetItemChecked(layers.SelectedIndex, true);
                Pump();
                Assert.Equal(mapLayer.Key, Assert.Single((RgSvgLayer[])columns.GetType().GetProperty("ClickableMapLayers").GetValue(columns)).MapLayerKey);
                Assert.True(((System.Windows.Forms.Control)Field(columns, "ckbAll")).Enabled);
            }
        }

        // J37: the web application's pictures show the map's labels, as the map shows them (the labels found
        // no place in the pictures' drawing and were left out)
        [Fact]
        public void WebApplicationPictures_ShowTheLabels()
        {
            if (SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap == null)
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.CreateDefaultMap();
            Map map = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap;
            Project project = _started.App.Project;
            Layer areas = project.NewLayer("WebLabels", LayerType.Polygon, null);
            project.LoadResource(areas);
            areas.SetValue(areas.AddGeoObject(new[] { new Point(9500000, 52000000), new Point(9700000, 52000000), new Point(9700000, 52200000), new Point(9500000, 52200000), new Point(9500000, 52000000) }), areas.IdColumn.Index, "LABEL");
            MapLayer mapLayer = map.InsertSorted(areas);
            map.FitInMapLayers(mapLayer.Key);
            string folder = Path.Combine(_started.Dir, "weblabels");
            Directory.CreateDirectory(folder);
            object side = typeof(Map).Assembly.GetType("SymeLor.GeoMarketing.Api.ApiTools", true).GetMethod("ToInterfaces", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(RgSvgLayer) }, null).Invoke(null, new object[] { new RgSvgLayer(mapLayer.Key) });
            Array sides = Array.CreateInstance(side.GetType(), 1);
            sides.SetValue(side, 0);
            object backendMap = typeof(Map).GetProperty("InternalMap", Any).GetValue(map);
            string templates = Path.Combine(Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "SvgTemplates");
            string[] files = (string[])backendMap.GetType().GetMethod("WriteSVG", Any).Invoke(backendMap, new object[] { sides, 96f, 0, false, templates, folder, SvgDynamicMode.FullyStatic });
            // the square's clickable path gives its box in the pictures' pixels; its label lies inside, off its outline
            int[] d = System.Text.RegularExpressions.Regex.Matches(System.Text.RegularExpressions.Regex.Match(File.ReadAllText(Path.Combine(folder, "map.svg")), "<path id=\"o[0-9_]+\" d=\"([^\"]+)\"").Groups[1].Value, "[0-9]+").Cast<System.Text.RegularExpressions.Match>().Select(m => int.Parse(m.Value)).ToArray();
            Rectangle inside = Rectangle.FromLTRB(d.Where((v, i) => i % 2 == 0).Min() + 5, d.Where((v, i) => i % 2 == 1).Min() + 5, d.Where((v, i) => i % 2 == 0).Max() - 5, d.Where((v, i) => i % 2 == 1).Max() - 5);
            int dark = 0;
            foreach (string picture in files.Where(f => f.EndsWith(".png")))
                using (Bitmap bitmap = new Bitmap(Path.Combine(folder, picture)))
                    for (int x = inside.Left; x < inside.Right; x++)
                        for (int y = inside.Top; y < inside.Bottom; y++)
                            if (bitmap.GetPixel(x, y).A > 0 && bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
                                dark++;
            Assert.True(dark > 20, "dark pixels inside the square: " + dark);
        }

        // J37: grouped by a column, the web application writes one page per group in its own folder; each
        // group's map names its pictures beside it (they lay in the folder above only, and its map showed none)
        [Fact]
        public void WebApplicationGroupedByAColumn_EachGroupFolderHoldsThePicturesItsMapNames()
        {
            if (SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap == null)
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.CreateDefaultMap();
            Map map = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.ActivatedMap;
            MapLayer mapLayer = map.InsertSorted(Shops("WebGroups"));
            map.FitInMapLayers(mapLayer.Key);
            string folder = Path.Combine(_started.Dir, "webgroups");
            Directory.CreateDirectory(folder);
            Column sales = mapLayer.Layer.Columns.Cast<Column>().First(c => c.Name == "Sales");
            RgSvgLayer config = new RgSvgLayer(mapLayer.Key);
            config.UnfilteredColumnKeys = new[] { sales.Key };
            config.FilterColumnKey = sales.Key;
            object side = typeof(Map).Assembly.GetType("SymeLor.GeoMarketing.Api.ApiTools", true).GetMethod("ToInterfaces", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(RgSvgLayer) }, null).Invoke(null, new object[] { config });
            Array sides = Array.CreateInstance(side.GetType(), 1);
            sides.SetValue(side, 0);
            object backendMap = typeof(Map).GetProperty("InternalMap", Any).GetValue(map);
            string templates = Path.Combine(Path.GetDirectoryName(typeof(RegioApplication).Assembly.Location), "SvgTemplates");
            backendMap.GetType().GetMethod("WriteSVG", Any).Invoke(backendMap, new object[] { sides, 96f, 0, false, templates, folder, SvgDynamicMode.FullyStatic });
            Assert.Equal(new[] { "140", "200", "80" }, Directory.GetDirectories(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            foreach (string group in Directory.GetDirectories(folder))
            {
                string[] pictures = System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(Path.Combine(group, "map.svg")), "href=\"([^\"]+)\"").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).ToArray();
                Assert.NotEmpty(pictures);
                Assert.All(pictures, picture => Assert.True(File.Exists(Path.Combine(group, picture)), group + ": " + picture));
            }
        }
    }
}
