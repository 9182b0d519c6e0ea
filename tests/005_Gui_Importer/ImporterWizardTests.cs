using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The older import wizard (ImportWizard, nothing in the program opens it: the FileImport key
    /// opens the dynamic import wizard), driven by its Next button.
    /// </summary>
    [Collection("Started program")]
    public class ImporterWizardTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public ImporterWizardTests(StartedProgram started)
        {
            _started = started;
            if (started.App.Project == null)
                started.NewProject();
        }

        public void Dispose()
        {
            _started.NewProject();
        }

        static object Field(object o, string name)
        {
            Type t = o.GetType();
            while (t.GetField(name, Any) == null) t = t.BaseType;
            return t.GetField(name, Any).GetValue(o);
        }
        static readonly Assembly Gui = typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly;
        static void Next(Form wizard) { ((Button)Field(wizard, "next")).PerformClick(); Application.DoEvents(); }
        static object Step(Form wizard) { return wizard.GetType().GetProperty("CurrentStep", Any).GetValue(wizard); }
        static string StepName(Form wizard) { return Step(wizard).GetType().Name; }

        static void Choose(Form wizard, string comboBox, int index) { ((ComboBox)Field(Step(wizard), comboBox)).SelectedIndex = index; }
        static void Check(Form wizard, string radioButton) { ((RadioButton)Field(Step(wizard), radioButton)).Checked = true; }

        // Geocodes the comma separated lines into a new point layer: the steps up to ConfigurateGeocode.
        Form OpenAtConfigurateGeocode(string name, string[] lines)
        {
            string csv = Path.Combine(_started.Dir, name + ".csv");
            File.WriteAllLines(csv, lines);
            Form wizard = (Form)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizard.ImportWizard", true), Any, null, new object[] { _started.App.Project }, null);
            Assert.Equal(0, ModalDialogs.Close("frmUnexpectedException", () => wizard.Show()));
            Assert.Equal("SelectImportGeocode", StepName(wizard));
            Check(wizard, "rbGeocode");
            Choose(wizard, "cbGeoCodelayer", 0);
            ((TextBox)Field(Step(wizard), "tbLayerName")).Text = name;
            Next(wizard);
            Assert.Equal("SelectDataSource", StepName(wizard));
            Check(wizard, "rbFile");
            ((TextBox)Field(Step(wizard), "tbFileName")).Text = csv;
            Next(wizard);
            Assert.Equal("TextWizardDataDefinition", StepName(wizard));
            Next(wizard);
            Assert.Equal("TextWizardDataSeparation", StepName(wizard));
            ((RadioButton[])Field(Step(wizard), "_SeparatorButtons"))[2].Checked = true;
            Next(wizard);
            Assert.Equal("TextWizardColumnDefinition", StepName(wizard));
            object handler = Handler(wizard);
            Assert.Equal(',', handler.GetType().GetProperty("Separator").GetValue(handler));
            Assert.Equal(lines[0].Split(','), handler.GetType().GetProperty("ColumnHeaders").GetValue(handler));
            Next(wizard);
            Assert.Equal("ConfigurateGeocode", StepName(wizard));
            return wizard;
        }
        static object Handler(Form wizard) { return wizard.GetType().GetProperty("DataHandler").GetValue(wizard); }
        static Layer Target(Form wizard) { object h = Handler(wizard); return (Layer)h.GetType().GetProperty("GeocodeLayer").GetValue(h); }

        // MatchColumns: all source columns are taken into the layer by a double click.
        static void TakeAllColumns(Form wizard, int count)
        {
            Assert.Equal("MatchColumns", StepName(wizard));
            object columns = Field(Step(wizard), "matchColumnControl1");
            ((FarPoint.Win.Spread.SheetView)Field(columns, "fpSpread1_Sheet1")).AddSelection(0, 1, count, 1);
            columns.GetType().GetMethod("fpSpread1_CellDoubleClick", Any).Invoke(columns, new object[] { null, null });
            Next(wizard);
        }

        // Geocoding a CSV into a new point layer runs every step: the separation step hands the
        // comma and the column names of the first line to the DataHandler, ConfigurateGeocode takes
        // the coordinate columns, MatchColumns the columns to import, ConfigurateImport runs the
        // import and ImportFinished commits the new layer. (The values are read before the commit:
        // the committed layer is saved, closed and opened again, and a reopened new layer comes back
        // without its object data; README.)
        [Fact]
        public void ImportWizard_GeocodesACsvByCoordinatesIntoANewLayer()
        {
            Layer layer;
            using (Form wizard = OpenAtConfigurateGeocode("Sales points", new[] { "Name,X,Y,Sales", "North,8.5,50.1,120", "South,8.6,49.9,80", "East,8.8,50.0,200" }))
            {
                Check(wizard, "rbCoordinates");
                Choose(wizard, "cbStartX", 1);
                Choose(wizard, "cbStartY", 2);
                Next(wizard);
                TakeAllColumns(wizard, 4);
                Assert.Equal("ConfigurateImport", StepName(wizard));
                Next(wizard);
                Assert.Equal("ImportFinished12", StepName(wizard));
                layer = Target(wizard);
                Assert.Equal(200, Convert.ToInt32(layer.GetValue(2, layer.Columns.GetFirstColumnWithName("Sales").Index)));
                Assert.Equal(new Point(8800000, 50000000), layer.GetObjectCentroid(2));     // East at 8.8 / 50.0
                Next(wizard);
                Assert.Equal(DialogResult.OK, wizard.DialogResult);
            }
            Assert.Equal("Sales points", layer.Name);
            Assert.Equal(3, layer.ObjectCount);
        }

        // Address geocoding: ConfigurateGeocode hands the geocoder and the street, postcode and
        // city columns on, MatchColumns goes on to ConfigurateAddressGeocode, which places the
        // record on its street of a reference project's geocoder (the data of the geocoder tests).
        [Fact]
        public void ImportWizard_GeocodesACsvOfAddressesThroughTheGeocoder()
        {
            AddReferenceTown();
            using (Form wizard = OpenAtConfigurateGeocode("Shops", new[] { "Name,Street,Postcode,City", "Shop,Lindenweg 4,12345,Musterstadt" }))
            {
                Check(wizard, "rbAddress");
                Choose(wizard, "cbStartStreet", 1);
                Choose(wizard, "cbStartZip", 2);
                Choose(wizard, "cbStartCity", 3);
                Next(wizard);
                TakeAllColumns(wizard, 4);
                Assert.Equal("ConfigurateAddressGeocode", StepName(wizard));
                Next(wizard);
                Assert.Equal("ImportFinished12", StepName(wizard));
                Layer layer = Target(wizard);
                Assert.Equal(1, layer.ObjectCount);
                Point at = layer.GetObjectCentroid(0);                  // even numbers: east of the northbound Lindenweg at 8.006
                Assert.InRange(at.X, 8006001, 8006200);
                Assert.InRange(at.Y, 50000000, 50002000);
                Next(wizard);
                Assert.Equal(DialogResult.OK, wizard.DialogResult);
            }
        }

        // A background project with one made-up town and its geocoder, as the geocoder tests make it.
        void AddReferenceTown()
        {
            IBackend backend = (IBackend)_started.App.InternalApplication;
            if (backend.BackgroundGeocoders.Length > 0)
                return;
            string file = Path.Combine(_started.Dir, "town.rgx");
            IProject data = backend.CreateProject(file);
            ILayer streets = data.CreateLayer("Streets", SymeLor.GeoMarketing.Shared.LayerType.Line, data.GetProjectFolderTree(SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer).Folder);
            string[] names = { "Hauptstraße", "Bahnhofstraße", "Lindenweg" };
            GeocoderSourceItem[] items = new GeocoderSourceItem[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                Point from = new Point(8000000 + 3000 * i, 50000000), to = new Point(8000000 + 3000 * i, 50002000);
                int index = streets.InsertGeoObject(new UnboundGeoObject(new[] { new[] { from, to } }, from));
                streets.IDColumn[index] = "S" + i;
                items[i] = new GeocoderSourceItem
                {
                    Id = "S" + i, Name = names[i], CityCodeLeft = "1", CityCodeRight = "1", CityNameLeft = "Musterstadt", CityNameRight = "Musterstadt",
                    PostcodeLeft = "12345", PostcodeRight = "12345", HouseNumberStructLeft = (byte)SymeLor.GeoMarketing.Backend.Geocoder.HouseNumberOrder.Odd, FromHouseNumberLeft = "1", ToHouseNumberLeft = "9",
                    HouseNumberStructRight = (byte)SymeLor.GeoMarketing.Backend.Geocoder.HouseNumberOrder.Even, FromHouseNumberRight = "2", ToHouseNumberRight = "10"
                };
            }
            int matches, mismatches;
            data.CreateGeocoder("DE", new[] { streets }, null, "DE", items, out matches, out mismatches);
            data.Close();
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");   // the project language comes from it
            backend.AddReferenceProject(file);
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
